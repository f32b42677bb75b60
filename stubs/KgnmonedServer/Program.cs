// Stand-in for the application server that KgnmonedBD reaches, which can't be had here: a plain WCF
// service of the IKgnmonedWCF contract over net.tcp, one instance a session, run with Mono:
//   mono KgnmonedServer.exe net.tcp://127.0.0.1:8731/Kgnmoned
// Its answers are built from each call's inputs and the session (user, company, last exit).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;

namespace KgnmonedServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KgnmonedService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(KgnmonedBD.ServiceReference.IKgnmonedWCF), new NetTcpBinding(SecurityMode.None), args[0]);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
                operation.Behaviors.Add(new ObjectArrayFormatter());
            host.Open();
            ((ChannelDispatcher)host.ChannelDispatchers[0]).ErrorHandlers.Add(new FaultReply());
            KeepNoChannels(host);
            Console.WriteLine("listening at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Mono's TcpChannelListener compares each new client with the channels it accepted before;
        /// one that is closing right then makes that comparison throw, and the new client is left
        /// unanswered. With an accepted-channel list that keeps nothing there is nothing to compare.
        /// </summary>
        static void KeepNoChannels(ServiceHost host)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            object listener = host.ChannelDispatchers[0].Listener;
            listener = listener.GetType().GetField("inner_listener", flags).GetValue(listener);
            listener.GetType().GetField("accepted_channels", flags).SetValue(listener, new NoChannels());
        }
    }

    class NoChannels : SynchronizedCollection<IDuplexSessionChannel>
    {
        protected override void InsertItem(int index, IDuplexSessionChannel item)
        {
        }
    }

    /// <summary>
    /// Mono turns a FaultException into an internal fault that lacks the request's MessageID in
    /// RelatesTo, so the client never matches it to its call; this sends the fault's own message.
    /// </summary>
    class FaultReply : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current?.IncomingMessageHeaders.MessageId;
        }
    }

    /// <summary>
    /// Mono's own formatter ignores [ServiceKnownType], so an object[] inside an object part fails;
    /// this one (de)serializes every part with a DataContractSerializer that knows object[].
    /// </summary>
    class ObjectArrayFormatter : IOperationBehavior, IDispatchMessageFormatter
    {
        static readonly Type[] known = { typeof(object[]) };
        OperationDescription operation;

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Formatter = new ObjectArrayFormatter { operation = operationDescription };
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }

        static DataContractSerializer Serializer(MessagePartDescription part)
        {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, known);
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            foreach (MessagePartDescription part in operation.Messages[0].Body.Parts)
                parameters[part.Index] = Serializer(part).ReadObject(reader);
            if (!empty)
                reader.ReadEndElement();
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return Message.CreateMessage(messageVersion, operation.Messages[1].Action, new Reply(operation.Messages[1].Body, parameters, result));
        }

        class Reply : BodyWriter
        {
            readonly MessageBodyDescription body;
            readonly object[] parameters;
            readonly object result;

            public Reply(MessageBodyDescription body, object[] parameters, object result) : base(true)
            {
                this.body = body;
                this.parameters = parameters;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                foreach (MessagePartDescription part in body.Parts)
                    Serializer(part).WriteObject(writer, parameters[part.Index]);
                writer.WriteEndElement();
            }
        }
    }
}
