// Stand-in for the remote app server, which can't be had here: a plain net.tcp service of
// ServiceReference.IKNmEtsenWCF, built for net48 and run with Mono. Every answer is computed from
// the request or from its own state; it runs no SQL and holds no database.
//
//   mono AppServer.exe PORT
//
// serves net.tcp://localhost:PORT/ (security None, one instance per session), prints a line when
// it listens and one per call, and stops at the end of its standard input or when it is killed.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml;
    using KNmEtsenBD.ServiceReference;

    /// <summary>
    /// Mono's WCF formatter ignores [ServiceKnownType], so the host serves one untyped operation
    /// and reads and writes the parts of IKNmEtsenWCF itself.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IUntyped
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Service : IUntyped, IKNmEtsenWCF
    {
        const string Ns = "http://kactus";
        static readonly Type[] Known = { typeof(object[]) };

        /// <summary>The rows of each data provider, shared by all sessions.</summary>
        static readonly Dictionary<string, List<object>> Providers = new Dictionary<string, List<object>>();

        /// <summary>Set by a successful ProgramLogin on this session.</summary>
        string user;

        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IUntyped), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("listening on " + address);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }

        /// <summary>
        /// Finds the contract's method by the last segment of the action, reads its in and ref
        /// parts, invokes it and writes NameResponse with NameResult and the out and ref parts.
        /// </summary>
        public Message Process(Message request)
        {
            string action = request.Headers.Action;
            MethodInfo method = typeof(IKNmEtsenWCF).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
            ParameterInfo[] parameters = method.GetParameters();
            ParameterInfo[] inputs = parameters.Where(p => !p.IsOut).ToArray();
            object[] args = new object[parameters.Length];
            using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
            {
                reader.ReadStartElement(method.Name, Ns);
                foreach (ParameterInfo p in inputs)
                {
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader);
                }
            }
            Console.WriteLine(method.Name + "(" + string.Join(", ", inputs.Select(p => p.Name + "=" + Show(args[p.Position]))) + ")");

            if (user == null && method.Name != "ProgramLogin")
            {
                return Fault(request, method.Name + " refused: this session has not logged in with ProgramLogin");
            }
            object result;
            try
            {
                lock (Providers)
                {
                    result = method.Invoke(this, args);
                }
            }
            catch (TargetInvocationException ex)
            {
                return Fault(request, ex.InnerException.Message);
            }
            return Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                foreach (ParameterInfo p in parameters.Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                }
                writer.WriteEndElement();
            }));
        }

        /// <summary>
        /// A fault thrown out of Process makes Mono drop the session, so it goes back as a reply.
        /// </summary>
        static Message Fault(Message request, string text)
        {
            Console.WriteLine("  fault: " + text);
            return Message.CreateMessage(request.Version, MessageFault.CreateFault(new FaultCode("Sender"), text), "http://www.w3.org/2005/08/addressing/soap/fault");
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, Known);
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null)
            {
                return "{" + string.Join(", ", array.Select(Show)) + "}";
            }
            return value == null ? "null" : value is string ? "\"" + value + "\"" : value.ToString();
        }

        static List<object> Rows(string provider)
        {
            List<object> rows;
            if (!Providers.TryGetValue(provider, out rows))
            {
                Providers[provider] = rows = new List<object>();
            }
            return rows;
        }

        /// <summary>Appends Delta to the provider's rows.</summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Rows(ProviderName).Add(Delta);
            ErrorCount = 0;
            return null;
        }

        /// <summary>The provider's rows, at most Count of them when Count >= 0.</summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> rows = Rows(ProviderName);
            object[] records = (Count >= 0 ? rows.Take(Count) : rows).ToArray();
            RecsOut = records.Length;
            return records;
        }

        /// <summary>The data sent, followed by the provider's row count.</summary>
        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data.Concat(new object[] { Rows(ProviderName).Count }).ToArray();
        }

        /// <summary>The names of the providers that hold rows, joined with ','.</summary>
        public object AS_GetProviderNames()
        {
            return string.Join(",", Providers.Where(p => p.Value.Count > 0).Select(p => p.Key).OrderBy(name => name));
        }

        /// <summary>The provider's name and row count.</summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { ProviderName, Rows(ProviderName).Count };
        }

        /// <summary>The first row of the provider whose first value equals Row, else null.</summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows(ProviderName).FirstOrDefault(r => r is object[] && Equals(((object[])r).FirstOrDefault(), Row));
        }

        /// <summary>Params comes back as the command text and the provider's row count.</summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = new object[] { CommandText, Rows(ProviderName).Count };
        }

        /// <summary>pDataIN is {user, password, ...}; an empty or missing password fails.</summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || Convert.ToString(pDataIN[1]) == "")
            {
                pStError = "ProgramLogin refused: the password is empty";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        /// <summary>Hands the input back, with its length as the result.</summary>
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        /// <summary>One path a program: user type/user code/program.</summary>
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(program => (object)(pStTipUsua + "/" + pStCodUsua + "/" + program)).ToArray();
        }

        /// <summary>The number of values sent.</summary>
        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        /// <summary>
        /// pDataIN[0] is the statement. An empty one is refused; otherwise the user of the
        /// session and the statement come back, since no SQL is run.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || Convert.ToString(pDataIN[0]).Trim() == "")
            {
                pStError = "EjecutarSQL refused: the statement is empty";
                return 1;
            }
            pDataOUT = new object[] { user, pDataIN[0] };
            pStError = "";
            return 0;
        }
    }

    /// <summary>A message body written by a delegate.</summary>
    class Body : BodyWriter
    {
        readonly Action<XmlDictionaryWriter> write;

        public Body(Action<XmlDictionaryWriter> write) : base(true)
        {
            this.write = write;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            write(writer);
        }
    }
}
