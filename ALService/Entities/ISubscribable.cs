/*
 * ICollectionCallbackActionChooser maps a change kind to an action run on a callback and an
 * element; ISubscribable is the base of the duplex contracts.
 */
using System;
using System.ServiceModel;

namespace ALService.Entities
{
    internal interface ICollectionCallbackActionChooser<ChangeCallback, TElement>
    {
        Action<ChangeCallback, TElement> ChooseCollectionChange(ALInfos.CollectionChangeTypes type);
    }

    [ServiceContract]
    public interface ISubscribable
    {
        /// <summary>
        /// Has no [OperationContract], so WCF does not expose it to clients.
        /// </summary>
        void Subscribe();
    }
}
