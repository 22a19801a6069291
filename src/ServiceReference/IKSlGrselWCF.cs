namespace KSlGrselBD.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;


    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName="ServiceReference.IKSlGrselWCF", Namespace="http://kactus", SessionMode=SessionMode.Required)]
    public interface IKSlGrselWCF
    {
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKSlGrselWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_GetRecords", ReplyAction="http://kactus/IKSlGrselWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_DataRequest", ReplyAction="http://kactus/IKSlGrselWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKSlGrselWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_GetParams", ReplyAction="http://kactus/IKSlGrselWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_RowRequest", ReplyAction="http://kactus/IKSlGrselWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/AS_Execute", ReplyAction="http://kactus/IKSlGrselWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/ProgramLogin", ReplyAction="http://kactus/IKSlGrselWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out string pStError);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/Generic", ReplyAction="http://kactus/IKSlGrselWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKSlGrselWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/ActualizarSalidas", ReplyAction="http://kactus/IKSlGrselWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKSlGrselWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action="http://kactus/IKSlGrselWCF/GenerarRMT", ReplyAction="http://kactus/IKSlGrselWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/AsignaEmpresa", ReplyAction="http://kactus/IKSlGrselWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKSlGrselWCF/EjecutarSQL", ReplyAction="http://kactus/IKSlGrselWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
