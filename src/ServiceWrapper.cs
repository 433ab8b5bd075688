/*
 * Builds WCF client channels over an unsecured net.tcp binding and replaces each operation's
 * serializer behavior so that the operation's declared known types reach its
 * DataContractSerializer. ServiceWrapper creates a ChannelFactory, runs KnownTypes.Apply on its
 * endpoint, and only then calls CreateChannel, which opens the factory and reads these behaviors.
 * Apply takes any ServiceEndpoint, so the same replacement can be run on a host's endpoint.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://{host}:{port}/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Set only by the constructor; callers get the proxy typed as the contract T.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            // SecurityMode.None sends no credentials or transport security, so the host must use
            // the same binding mode.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            KnownTypes.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Hands each operation's [ServiceKnownType] types to its serializer, which Mono leaves out
    /// for synchronous operations.
    /// </summary>
    public static class KnownTypes
    {
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                // Removes the default behavior before adding the subclass, so the operation ends
                // with one serializer behavior: the one below.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new OperationSerializer(operation));
            }
        }

        private class OperationSerializer : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operation;

            public OperationSerializer(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                // The knownTypes argument is not used; every message part of the operation gets a
                // serializer built from operation.KnownTypes instead.
                return new DataContractSerializer(type, name, ns, operation.KnownTypes);
            }
        }
    }
}
