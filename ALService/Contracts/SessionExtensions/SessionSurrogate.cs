/*
 * Swaps InvestigationResult and SessionElem objects, subclasses included, for
 * InvestigationResultData and SessionElemData when the data contract serializer writes them, and
 * swaps them back when it reads them. GetDataContractType names the contract type,
 * GetObjectToSerialize casts outgoing objects, and GetDeserializedObject casts incoming data
 * objects back. On schema import the two data type names map back to the domain types.
 */
using System;
using ALService.Tasks;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using ALService.Examination.Results;
using System.Collections.Generic;

namespace ALService.Contracts.SessionExtensions
{
    class SessionSurrogate : IDataContractSurrogate
    {
        
        public object GetCustomDataToExport(Type clrType, Type dataContractType)
        {
            return null;
        }

        public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
        {
            return null;
        }

        public Type GetDataContractType(Type type)
        {
            if (typeof(InvestigationResult).IsAssignableFrom(type))
                return typeof(InvestigationResultData);

            if (typeof(SessionElem).IsAssignableFrom(type))
                return typeof(SessionElemData);

            return type;
        }

        public object GetDeserializedObject(object obj, Type targetType)
        {
            // When the serializer asked for the data type itself, the data object is returned
            // without conversion.
            if (obj is InvestigationResultData && targetType==typeof(InvestigationResultData))
                return obj;
            else
                if (obj is SessionElemData && targetType == typeof(SessionElemData))
                    return obj;

            if (obj is InvestigationResultData)
            {
                var res = (InvestigationResult)(obj as InvestigationResultData);
                // Incoming data may leave InnerResults null; an empty list takes its place, so
                // code walking the result tree can enumerate or add without a null check.
                if (res.InnerResults==null)
                    res.InnerResults=new List<InvestigationResult>();
                return res;
            }

            if (obj is SessionElemData)
                return (SessionElem)(obj as SessionElemData);

            return obj;
        }

        public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
        {
        }

        public object GetObjectToSerialize(object obj, Type targetType)
        {
            if (obj is InvestigationResult)
                return (InvestigationResultData)(obj as InvestigationResult);

            if (obj is SessionElem)
                return (SessionElemData)(obj as SessionElem);

            return obj;
        }

        public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
        {
            // Matches on the bare type name, ordinal and case-sensitive, and ignores the
            // namespace; null means no mapping.
            if (typeName.Equals("InvestigationResultData"))
                return typeof(InvestigationResult);

            if (typeName.Equals("SessionElemData"))
                return typeof(SessionElem);

            return null;
        }

        public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
        {
            return typeDeclaration;
        }
    }
}
