namespace KNmEtsenBD.ServiceReference
{
    using System;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmEtsenWCF", SessionMode = SessionMode.Required)]
    public interface IKNmEtsenWCF
    {
        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AS_Execute", ReplyAction = "http://kactus/IKNmEtsenWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmEtsenWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/Generic", ReplyAction = "http://kactus/IKNmEtsenWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmEtsenWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmEtsenWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmEtsenWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmEtsenWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmEtsenWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmEtsenWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmEtsenWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
