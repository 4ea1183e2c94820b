/*
 * Builds a typed WCF client channel to host:port over net.tcp with no security, at the fixed path
 * /KBpBeotoWCF. Before the channel is created, AddKnownTypes replaces each operation's data
 * contract serializer behavior with KnownTypesBehavior, which gives every serializer that
 * operation's own known types. The stub server calls AddKnownTypes on its endpoint as well, so
 * both ends serialize the same way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Canal WCF hacia el servidor de aplicaciones, en host y puerto TCP
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/KBpBeotoWCF");
            // This must run before CreateChannel, which opens the factory; behaviors added after
            // that point are not applied.
            AddKnownTypes(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        // Mono's WCF passes [ServiceKnownType] to the serializer only for async-pattern operations: hand each operation its own.
        public static void AddKnownTypes(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                // The default behavior is removed so that only the replacement supplies the
                // serializer.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        /// <summary>
        /// The subclass keeps every base setting and changes only the known types.
        /// </summary>
        private class KnownTypesBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operation;

            public KnownTypesBehavior(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                // The knownTypes argument is dropped and operation.KnownTypes is passed instead.
                return base.CreateSerializer(type, name, ns, operation.KnownTypes);
            }
        }
    }
}
