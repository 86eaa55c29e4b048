using System;
using System.Runtime.Serialization;
using System.Security.Principal;
using ALService.Infrastructure;

namespace ALService.Security
{
    /// <summary>
    /// Элемент безопасности - 
    /// запись объекта AccessList (аналог дискреционного списока управления доступом Discretionary Access Control List - DACL,
    /// но не ACL - такая операция невозможна, поэтому вручную работаем со списком ролей)
    /// </summary>
    [DataContract]
    public class SecurityEntity
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SecurityEntity()
        {
        }

        /// <summary>
        /// Создает новый элемент с указанной ролью
        /// </summary>
        /// <param name="name">имя объекта AD</param>
        /// <param name="role">роль</param>
        public SecurityEntity(string name, string role)
        {
            // The FullName setter catches its own failures, so an unresolvable name leaves Sid
            // null while Role stays set.
            try
            {
                Role = role;
                FullName = name;
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Security, e);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Роль объекта AD в ALS
        /// </summary>
        [DataMember]
        public string Role { get; set; }

        /// <summary>
        /// Предоставленная SID
        /// </summary>
        [DataMember]
        public string Sid { get; set; }

        /// <summary>
        /// Приведенная к SecurityIdentifier предоставленная SID
        /// </summary>
        public SecurityIdentifier CastedSid
        {
            get
            {
                try
                {
                    // Returns null both for a missing SID and for one that fails to parse, so
                    // callers cannot tell the two apart.
                    if (Sid == null)
                        return null;
                    else
                        return new SecurityIdentifier(Sid);
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Security, e);
                    return null;
                }
            }
            set
            {
                Sid = value.Value;
            }
        }

        /// <summary>
        /// Полное имя объекта AD 
        /// </summary>
        public string FullName
        {
            get
            {
                try
                {
                    // The SID is mapped to an account name through Windows on every read; an
                    // unset, malformed or unmapped SID yields an empty string.
                    return
                        new SecurityIdentifier(Sid).Translate(typeof(NTAccount)).Value;
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Security, e);
                    return string.Empty;
                }
            }
            set
            {
                try
                {
                    // If translation fails, Sid keeps its previous value and only a warning is
                    // traced.
                    Sid =
                        new NTAccount(value).Translate(typeof(SecurityIdentifier)).Value;
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Security, e);   
                }
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Проверяет, равны ли текущий и указанный элементы безопасности
        /// (ролями не проверяется)
        /// </summary>
        public bool EqualSids(SecurityEntity b)
        {
            try
            {
                // If this entry's own Sid is null or either SID is malformed, the constructor
                // below throws and the result is false, so an entry without a SID never matches
                // another.
                if (ReferenceEquals(b, null) || b.Sid == null)
                    return false;

                return new SecurityIdentifier(Sid).Equals(new SecurityIdentifier(b.Sid));
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Security, e);
                return false;
            }
        }

        /// <summary>
        /// Проверяет, совпадают ли роли указанного и текущего объекта безопасности
        /// </summary>
        public bool EqualRoles(SecurityEntity b)
        {
            if (ReferenceEquals(b, null))
                return false;
            else
                return EqualRoles(b.Role);
        }

        /// <summary>
        /// Проверяет, является ли роль объекта безопасности указанной ролью
        /// </summary>
        /// <param name="role">указанная роль</param>
        public bool EqualRoles(string role)
        {
            return Role.ToLower().Equals(role.ToLower());
        }

        /// <summary>
        /// Проверяет, равны ли указанный и текущий элементы безопасности
        /// </summary>
        public static bool operator == (SecurityEntity a, SecurityEntity b)
        {
            // Two nulls are equal, and exactly one null is not.
            if (ReferenceEquals(a, b))
                return true;
            else if (!ReferenceEquals(a, null) && !ReferenceEquals(b, null))
                return a.EqualRoles(b) && a.EqualSids(b);
            else
                return false;
        }

        /// <summary>
        /// сравнивает два элемента безопасности
        /// </summary>
        /// <param name="a">1-й элемент</param>
        /// <param name="b">2-й лемент</param>
        public static bool operator != (SecurityEntity a, SecurityEntity b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Проверяет, равны ли текущий и указанный элемент безопасности
        /// </summary>
        public override bool Equals(object obj)
        {
            // This goes through the overloaded == operator, while any other type falls back to
            // reference equality.
            if (obj is SecurityEntity)
                return (obj as SecurityEntity == this);
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Возвращает хэш-код.
        /// </summary>
        public override int GetHashCode()
        {
            // Role is lower-cased, matching the case-insensitive role comparison, so roles "Admin"
            // and "admin" give the same hash code; a null Sid or Role contributes 0.
            return (Sid == null ? 0 : Sid.ToUpperInvariant().GetHashCode()) ^ (Role == null ? 0 : Role.ToLower().GetHashCode());
        }

        #endregion
    }
}
