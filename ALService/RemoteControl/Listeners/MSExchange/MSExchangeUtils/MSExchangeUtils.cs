using System;
using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
    public enum AddressType
    {
        User, 
        Group,
        DynamicGroup,
        Unknown
    }

    /// <summary>
    /// Comparable, so addresses can be sorted and searched.
    /// </summary>
    public interface IEmailAddress: IComparable
    {
        string Address { get; }
        List<IEmailAddress> Members { get; }
 
        AddressType GetAddressType();
        /// <summary>
        /// Takes an object, so callers may pass a type other than IEmailAddress.
        /// </summary>
        bool Contains(object email);

        /// <summary>
        /// includeGroups decides whether group entries appear in the flattened result.
        /// </summary>
        List<IEmailAddress> GetAllMembers(bool includeGroups);
        /// <summary>
        /// Роль метода состоит в формировании строки,
        /// по которой индексатор массива индексирует его.
        /// Например для Exchange 2003 этой строкой будет являться DistinguishedName,
        /// а для 2007, являющегося экземпляром данного класса, почтовый адрес
        /// </summary>
        string GetValueForIndexer();
    }

}
