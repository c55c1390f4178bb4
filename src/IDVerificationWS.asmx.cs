/*
 * Looks up identity records for an ID number, passed as @pCuit, through SQL Server stored
 * procedures and returns them as DataSets over SOAP. The exposed methods go through IDWebServiceDB
 * or IDWebServiceDBRequest, which build a name/value parameter array for VDO3SyncDataAccessSP.
 * That helper opens a connection from the "conn" app setting, runs the procedure and fills the
 * instance's VDO3Dataset, so successive calls within one service object add up tables in one set.
 * The class also holds many static fields that every request in the application domain shares:
 * BMValidateUser and BMLoginUser write some of them from query rows, and CleanVars resets most of
 * them. Other helpers run a raw SQL scalar, load one table or a reader, fill a caller's DataSet,
 * or write text to a file.
 */
using System;
using System.Data;

using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;

using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;

namespace GarvaNor
{    
    /// <summary>
    /// Namespace and Name set the XML namespace and service name published in the WSDL, and
    /// BasicProfile1_1 has ASP.NET check WS-I Basic Profile conformance of the bindings.
    /// </summary>
    [WebService(Namespace = " http://wsid.idverify.example/id/", Name = "Pellerel ID Verification Webservice")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]

    public class IDWebService : System.Web.Services.WebService
    {
        /// <summary>
        /// These static fields belong to the type, not to a request, so every concurrent call in
        /// the application domain reads and writes the same values until CleanVars resets them.
        /// </summary>
        public static int Zona = 0, OutletId = 0, UserID = 0, punto_entrega = 0;

        public static decimal CostoEnvio = 0, CostoEnvio_Moneda_Origen = 0, CostoEnvio_Moneda_Destino = 0;
        public static int operador = 0, pedido = 0;
        public static string pub = "";
        public static int Quantity = 0;
        public static int Id_Onix_Gen = 0, ShipTo = 1;
        public static string domicilio_entrega = "", codigo_postal = "", provincia = "", country_code = "";
        public static string estado_envio = "A";
        public static int tipo_envio = 0;
        public static decimal valor_envio = 0;
        public static string moneda = "";
        public static int peso_envio = 0;
        public static int peso_pub = 0;
        public static decimal tipo_cambio = 0;
        public static int filial = 0;
        public static decimal prod_envio = 0;
        public static string prod_moneda = "";
        public static decimal prod_tipo_cambio = 0;
        public static int modo_envio = 0;
        public static string localidad = "", empresa = "", contacto = "", telefono = "", email = "";
        public static string Moneda_Canal_Filial = "";
        public static string Moneda_Venta = "";
        public static decimal CambioProduccion_USD = 0;
        public static decimal CambioCanal_USD = 0;
        /// <summary>
        /// BMValidateUser sets this together with its own return value, from the last row the
        /// validation procedure returned.
        /// </summary>
        public static bool ValidData = false;
        public static string CountryCanal = "", SoportePub = "";
        public static bool ValidPub = false;
       
        /// <summary>
        /// Every VDO3SyncDataAccessSP call fills this set rather than a new one, so the tables of
        /// several calls made on one instance end up side by side in it.
        /// </summary>
        public DataSet VDO3Dataset = new DataSet("Pellerel");
        public DataSet VDO3DSPendigJobs = null;

        public static int Pedido_StoreId, Pedido_idfilialventa, Pedido_negocio, Pedido_id_filial_prod;
        public static string Pedido_tipo_pedido, Pedido_prod_moneda, Pedido_moneda_venta;
        public static int Pedido_Quantity, Pedido_canal;
        public static decimal Pedido_prod_costo, Pedido_prod_tipo_cambio, Pedido_tasa_prod, Pedido_Local_Costo;
        public static decimal Pedido_canal_tipo_cambio, Pedido_tasa_destino, Pedido_CostoEnvio_Moneda_Origen, Pedido_CostoEnvio_Sumado_Moneda_Origen, Pedido_CostoEnvio_Moneda_Destino;
        public static decimal Pedido_AdicionalFlete = 0, Pedido_AdicionalSeguro = 0, Pedido_CostoFlete = 0, Pedido_CostoSeguro = 0;
        public static string Pedido_insTTLDiff;
        /// <summary>
        /// These start at the decimal default of 0, but CleanVars sets them to 1.
        /// </summary>
        public static decimal CoefAjusteTCFilialOrigen, CoefAjusteTCFilialProduccion;


        public static decimal AdicionalFlete = 0, AdicionalSeguro = 0, CostoSeguro = 0, CostoFlete = 0;
        public static string MonedaEnvio = "", moneda_envio;

        public static decimal valor_logistica = 0;

        /// <summary>
        /// Both login checks reload this from the TTLDiff app setting, and CleanVars puts it back
        /// to "0".
        /// </summary>
        public static string strTTLDiff = "0";                

        public static int Detalle_Pedido_Quantity = 0;
        public static decimal Detalle_Pedido_tasa_editor = 0, Detalle_Pedido_Tipo_cambio_editor = 0;

        /// <summary>
        /// CleanVars leaves this array alone, as it does Id_Onix_Gen, iValidTransaction,
        /// OrderHasRows, valor_logistica, xmlFileName and moneda_envio, so those keep their last
        /// values across calls.
        /// </summary>
        public static string[,] arrDetalle_pedidos = null;
        public static int iXMLReg = 0, iRenglon = 0;

        public static bool PubAutorizadoCanal = false;
        public static bool iValidTransaction = false, OrderHasRows = false;
        public static int iTransactionCode = 0;
        public static string iTransactionMessage = "";
        public static int OrderNumber = 0;

        public static string xmlFileName = "";
        public IDWebService()
        {                                 
        }

        #region OtherFunctions

        /// <summary>
        /// Puts the shared static state back to its start values: zero, empty string, estado_envio
        /// "A" and ShipTo 1. It also drops the instance's pending-jobs set.
        /// </summary>
        private void CleanVars()
        {
            OrderNumber = 0;
            iTransactionCode = 0;
            iTransactionMessage = "";
            PubAutorizadoCanal = false;

            Zona = 0; CostoEnvio = 0; CostoEnvio_Moneda_Origen = 0; CostoEnvio_Moneda_Destino = 0;
            operador = 0;
            pedido = 0;
            pub = "";
            Quantity = 0;
            ShipTo = 1;
            domicilio_entrega = "";
            codigo_postal = "";
            provincia = "";
            country_code = "";
            estado_envio = "A";
            tipo_envio = 0;
            valor_envio = 0;
            moneda = "";
            peso_envio = 0;
            peso_pub = 0;
            tipo_cambio = 0;
            filial = 0;
            prod_envio = 0;
            prod_moneda = "";
            prod_tipo_cambio = 0;
            modo_envio = 0;
            localidad = "";
            empresa = "";
            contacto = "";
            telefono = "";
            email = "";
            Moneda_Canal_Filial = "";
            Moneda_Venta = "";
            CambioProduccion_USD = 0;
            CambioCanal_USD = 0;
            ValidData = false;
            CountryCanal = ""; OutletId = 0;
            UserID = 0;
            SoportePub = "";
            VDO3DSPendigJobs = null;
            ValidPub = false;

            AdicionalFlete = 0; AdicionalSeguro = 0;
            CostoSeguro = 0; CostoFlete = 0;
            MonedaEnvio = "";

            strTTLDiff = "0";

            tipo_envio = 0;
            codigo_postal = "";
            provincia = "";
            country_code = "";
            ShipTo = 1;
            localidad = ""; contacto = ""; domicilio_entrega = ""; telefono = ""; email = ""; empresa = "";

            Pedido_StoreId = 0; OutletId = 0; punto_entrega = 0;
            
            // Set to 1, not to the 0 these fields hold before CleanVars first runs.
            CoefAjusteTCFilialOrigen = 1; CoefAjusteTCFilialProduccion = 1;

            // Campos de Pedido
            Pedido_idfilialventa = 0;
            Pedido_negocio = 0;
            Pedido_tipo_pedido = "";
            Pedido_id_filial_prod = 0;
            Pedido_prod_costo = 0;
            Pedido_prod_moneda = "";
            Pedido_prod_tipo_cambio = 0;
            Pedido_tasa_prod = 0;
            Pedido_Quantity = 0;
            Pedido_Local_Costo = 0;
            Pedido_moneda_venta = "";
            Pedido_canal_tipo_cambio = 0;
            Pedido_canal = 0;
            Pedido_tasa_destino = 0;
            Pedido_CostoEnvio_Moneda_Origen = 0;
            Pedido_CostoEnvio_Moneda_Destino = 0;
            Pedido_AdicionalFlete = 0; Pedido_AdicionalSeguro = 0;
            Pedido_CostoFlete = 0; Pedido_CostoSeguro = 0;
            Pedido_insTTLDiff = "0";

            // Campos de Detalle de Pedido
            Detalle_Pedido_Quantity = 0;
            Detalle_Pedido_tasa_editor = 0; Detalle_Pedido_Tipo_cambio_editor = 0;

            iXMLReg = 0; iRenglon = 0;
        }

        #endregion
    
        /// <summary>
        /// Runs BGK_ValidaDatosOutlet for a title, outlet, user, password and medium type. It
        /// returns the ValidData flag from the result and copies pub, CountryCanal, OutletId,
        /// UserID and SoportePub into the shared statics. With no rows it returns false and changes
        /// none of those fields.
        /// </summary>
        private bool BMValidateUser(int idTitulo, int OutletId, String OutletUserId, String Password, string SoporteTipo)
        {
            // If the TTLDiff key is missing, the indexer returns null and ToString throws
            // NullReferenceException before any query runs.
            strTTLDiff = System.Configuration.ConfigurationManager.AppSettings["TTLDiff"].ToString();  
            bool bmValidateUser = false;
            // Each row holds a parameter name and a string value; the integer arguments are turned
            // into text so that every parameter goes to the procedure as a string.
            string[,] pars = { { "@idTitulo", idTitulo.ToString() }, { "@Canal", OutletId.ToString() }, { "@Usuario", OutletUserId }, { "@Clave", Password }, { "@Soporte", SoporteTipo } };

            // Validate Userdata            
            DataSet theData = VDO3SyncDataAccessSP("BGK_ValidaDatosOutlet", pars, "Outlet");
            // theData is the instance's VDO3Dataset, so Tables[0] is whichever table was added to
            // that set first.
            if (theData.Tables[0].Rows.Count > 0)
            {
                using (DataTable myDataValusTable = theData.Tables[0])
                {
                    // When several rows come back, each one overwrites the statics, so the last
                    // row decides the result.
                    foreach (DataRow vtrow in myDataValusTable.Rows)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case and throws
                        // FormatException for other text, so a value of "1" fails here.
                        bmValidateUser = ValidData = System.Convert.ToBoolean(vtrow["ValidData"].ToString());
                        pub = vtrow["pub"].ToString();
                        CountryCanal = vtrow["CountryCanal"].ToString();
                        // Qualified with the type name because the OutletId parameter hides the
                        // static field of the same name.
                        GarvaNor.IDWebService.OutletId = System.Convert.ToInt32(vtrow["OutletId"].ToString());
                        UserID = System.Convert.ToInt32(vtrow["UserID"].ToString());
                        SoportePub = vtrow["SoportePub"].ToString();
                    }
                }
            }
            // This disposes the same object as the VDO3Dataset field.
            theData.Dispose();
            return bmValidateUser;            
        }

        /// <summary>
        /// Runs BGK_ValidaUsuarios and counts the login as good only when the last returned row
        /// carries a UserID above 0. No rows, or a UserID of 0, gives false; the statics are still
        /// overwritten by every row that is read.
        /// </summary>
        private bool BMLoginUser(int OutletId, String OutletUserId, String Password)
        {
            strTTLDiff = System.Configuration.ConfigurationManager.AppSettings["TTLDiff"].ToString();  
            bool bmLoginUser = false;
            int iUserID = 0;
            
            string[,] pars = { { "@Canal", OutletId.ToString() }, { "@Usuario", OutletUserId }, { "@Clave", Password }};

            // Validate Userdata            
            DataSet theData = VDO3SyncDataAccessSP("BGK_ValidaUsuarios", pars, "Outlet");
            if (theData.Tables[0].Rows.Count > 0)
            {
                using (DataTable myDataValusTable = theData.Tables[0])
                    foreach (DataRow vtrow in myDataValusTable.Rows)
                    {
                        GarvaNor.IDWebService.OutletId = System.Convert.ToInt32(vtrow["OutletId"].ToString());
                        // The chained assignment stores the id both in the shared UserID and in
                        // the local that decides the result.
                        UserID = iUserID = System.Convert.ToInt32(vtrow["UserID"].ToString());
                    }
            }
            theData.Dispose();

            if (iUserID > 0)
                bmLoginUser = true;
            else
                bmLoginUser = false;

            return bmLoginUser;
        }

        private DataSet IDWebServiceDB(String IDNumber, String spName, String TableName)
        {
            string[,] pars = { { "@pCuit", IDNumber } };
            return VDO3SyncDataAccessSP(spName, pars, TableName);
        }

        private DataSet IDWebServiceDBRequest(String IDNumber, string Username, string Password)
        {
            string[,] pars = { { "@pCuit", IDNumber } };
            // Each call returns the same VDO3Dataset object, so these reassignments keep the
            // reference unchanged while tables pile up in it.
            VDO3Dataset = VDO3SyncDataAccessSP("ws_idverification_bancos", pars, "Bancos");
            VDO3Dataset = VDO3SyncDataAccessSP("ws_idverification_domicilios", pars, "Domicilios");
            VDO3Dataset = VDO3SyncDataAccessSP("ws_idverification_empresas", pars, "Empresas");
            VDO3Dataset = VDO3SyncDataAccessSP("ws_idverification_personales", pars, "Personales");
            VDO3Dataset = VDO3SyncDataAccessSP("ws_idverification_sociedades", pars, "Sociedades");
            string[,] parsConsulta = { { "@pCuit", IDNumber }, { "@Usuario", Username } };
            // Its return value is ignored, but the rows still land in VDO3Dataset under
            // "Consultas" and so go back to the caller.
            VDO3SyncDataAccessSP("ws_idverification_registra_consulta", parsConsulta, "Consultas");
            return VDO3Dataset;
        }

        #region WebMethods

        /// <summary>
        /// Has no WebMethod attribute, so it is not exposed over SOAP. It serialises the set filled
        /// by procedure "pp" into table "tt" as XML text.
        /// </summary>
        public string IDVerification_XMLRequest(string username, string password, String IDNumber)
        {
            string XML_File = IDWebServiceDB(IDNumber, "pp", "tt").GetXml();
            
            // GetXml produces no XML declaration, so one is added in front of the serialised set.
            XML_File = "<?xml version='1.0' encoding='ISO-8859-1'?>" + XML_File;
            return XML_File;
        }

        /// <summary>
        /// Returns the query log for a user between two instants, filled into a "Consultas" table.
        /// </summary>
        [WebMethod]
        public DataSet Reporte_Consultas(string username, string password, DateTime dtDesde, DateTime dtHasta )
        {            
            // Dates are formatted in the invariant culture with a 24-hour clock, so the text the
            // procedure receives does not change with the server's regional settings.
            string[,] pars = { { "@Usuario", username }, { "@Desde", dtDesde.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) }, { "@Hasta", dtHasta.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) } };
            return VDO3SyncDataAccessSP("ws_idverification_consultas", pars, "Consultas");
        }

        /// <summary>
        /// Exposed over SOAP; returns the Estructura_Societaria table for the given ID number.
        /// </summary>
        [WebMethod]
        public DataSet Estructura_Societaria(string username, string password, String IDNumber)
        {
            return IDWebServiceDB(IDNumber, "ws_idverification_estructura_societaria", "Estructura_Societaria");
        }

        /// <summary>
        /// This and the other methods without a WebMethod attribute are reachable only from within
        /// the class or from other code, not through the service endpoint.
        /// </summary>
        public DataSet IDVerification_Domicilios(string username, string password, String IDNumber)
        {
            return IDWebServiceDB(IDNumber,"ws_idverification_domicilios","Domicilios");
        }

        public DataSet IDVerification_Bancos(string username, string password, String IDNumber)
        {
            return IDWebServiceDB(IDNumber, "ws_idverification_bancos", "Bancos");
        }

        /// <summary>
        /// Exposed over SOAP; returns the combined multi-table lookup built by
        /// IDWebServiceDBRequest and keeps it in VDO3Dataset.
        /// </summary>
        [WebMethod]
        public DataSet IDVerification_Request(string username, string password, String IDNumber)
        {            
                VDO3Dataset = IDWebServiceDBRequest(IDNumber, username, password);              
                return VDO3Dataset;            
        }

        /// <summary>
        /// Uses the same procedure as the Empresas table of IDWebServiceDBRequest but names the
        /// result Relaciones_Laborales; the next two methods do the same for Personales and
        /// Sociedades.
        /// </summary>
        public DataSet IDVerification_Relaciones_Laborales(string username, string password, String IDNumber)
        {
            return IDWebServiceDB(IDNumber, "ws_idverification_empresas", "Relaciones_Laborales");
        }

        public DataSet IDVerification_Relaciones_Personales(string username, string password, String IDNumber)
        {
            return IDWebServiceDB(IDNumber, "ws_idverification_personales", "Relaciones_Personales");
        }

        public DataSet IDVerification_Relaciones_Societarias(string username, string password, String IDNumber)
        {
            return IDWebServiceDB(IDNumber, "ws_idverification_sociedades", "Relaciones_Societarias");
        }

        #endregion
        #region Common DB Functions

        /// <summary>
        /// Strips every single and double quote character, so "it's" becomes "its". A null input
        /// makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        private string RemoveQuotes(string CleanMe)
        {
            string strPattern = "['\"]";            
            return Regex.Replace(CleanMe, strPattern, String.Empty);
        }        
               
        /// <summary>
        /// Runs a literal SQL text command and returns its first column of the first row as an int.
        /// </summary>
        private int VDO3StringSQL(string strSQL)
        {
            SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            try
            {
                conn.Close();
            }
            catch
            {
                // do nothing
            }
            // Open sits outside the try, so a failed open throws straight to the caller, while a
            // failed command still reaches the finally that closes the connection.
            conn.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = conn;
            command.CommandType = CommandType.Text;
            command.CommandText = strSQL;            
            int countResult;
            try
            {
                // Convert.ToInt32 gives 0 when no row comes back, because ExecuteScalar then
                // returns null, but throws InvalidCastException for a database NULL.
                countResult = System.Convert.ToInt32(command.ExecuteScalar());
            }
            finally
            {
                conn.Close();
            }

            return countResult;
        }
        /// <summary>
        /// Runs a stored procedure and returns its first result set as a new standalone DataTable,
        /// not tied to VDO3Dataset.
        /// </summary>
        private DataTable VDO3DataTableAccessSP(string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            if (daTableName == "")
            {
                daTableName = "ID_WS";
            }
            try
            {
                conn.Close();
            }
            catch
            {
                // do nothing
            }
            conn.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = conn;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = strStoreName;
            // GetLength(0) is the number of name/value rows, so a single-row array such as { {
            // "@pCuit", "123" } } adds exactly one parameter.
            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                command.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }

            DataTable theTable = new DataTable();
            try
            {
                // Load reads the whole result before the finally closes the connection, so the
                // returned table no longer needs it.
                theTable.Load(command.ExecuteReader());
            }
            finally
            {
                conn.Close();
            }

            return theTable;
        }
        /// <summary>
        /// Runs a stored procedure and fills its result into VDO3Dataset under daTableName, using
        /// "ID_WS" when the name is empty, then returns that same set.
        /// </summary>
        private DataSet VDO3SyncDataAccessSP(string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            if (daTableName == "")
            {
                daTableName = "ID_WS";
            }
            try
            {
                conn.Close();
            }
            catch
            {
                // do nothing
            }
            conn.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = conn;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = strStoreName;
            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                command.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }

            SqlDataAdapter da = new SqlDataAdapter(command);
            try
            {
                // Because the connection is already open, Fill leaves it open and the finally
                // closes it. Rows go into an existing table of that name if there is one. Extra
                // result sets become tables named with a numeric suffix, such as Bancos1.
                da.Fill(VDO3Dataset, daTableName);
            }
            finally
            {
                conn.Close();
            }

            return VDO3Dataset;
        }

        /// <summary>
        /// Returns an open reader instead of filled data. CloseConnection ties the connection's
        /// life to the reader, so the caller must close or dispose the reader to release the
        /// connection.
        /// </summary>
        private SqlDataReader VDO3SyncDataAccessSPCF(string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            if (daTableName == "")
            {
                daTableName = "ImperiumWS";
            }
            try
            {
                conn.Close();
            }
            catch
            {
                // do nothing
            }
            conn.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = conn;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = strStoreName;
            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                command.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }
            
            SqlDataReader theData = command.ExecuteReader(CommandBehavior.CloseConnection);
                        
            return theData;            

        }

        /// <summary>
        /// Appends one line to the file, creating it if absent; FileShare.ReadWrite lets other
        /// handles read and write the file while it is open.
        /// </summary>
        public void VDO3XML2File(string LogFilePath, string Texto)
        {
            StreamWriter log = new StreamWriter(new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            log.WriteLine(Texto);
            log.Flush();
            log.Close();
        }

        public void VDO3XML2File(string LogFilePath, string Texto, bool doOverWrite)
        {
            // With doOverWrite true, FileMode.Create replaces any existing content; otherwise the
            // line is appended as in the two-argument overload.
            StreamWriter log = new StreamWriter(new FileStream(LogFilePath, doOverWrite ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            log.WriteLine(Texto);
            log.Flush();
            log.Close();
        }

        /// <summary>
        /// Same procedure run as VDO3SyncDataAccessSP, but it fills the caller's DataSet,
        /// defaulting the table name to "ImperiumWS", and returns that set.
        /// </summary>
        private DataSet VDO3DatasetAddTable(DataSet theDataset, string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            if (daTableName == "")
            {
                daTableName = "ImperiumWS";
            }
            try
            {
                conn.Close();
            }
            catch
            {
                // do nothing
            }
            conn.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = conn;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = strStoreName;
            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                command.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }

            SqlDataAdapter da = new SqlDataAdapter(command);
            try
            {
                da.Fill(theDataset, daTableName);
            }
            finally
            {
                conn.Close();
            }
            return theDataset;

        }
        #endregion
    }
}
