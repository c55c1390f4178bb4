/*
 * Runs end-to-end tests of the ID verification web service against a live instance: the Servicio
 * fixture launches the service once for the whole test class, and each test reaches it either as
 * SOAP over HTTP through Soap or by calling IDWebService directly in-process. Soap turns each
 * response into a DataSet, and Cuits reduces a table to its sorted cuit column so that row order
 * never affects an assertion. Every test relies on the rows loaded from tests/data.sql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using GarvaNor;
using Xunit;

// Starts ./start.sh tests/data.sql, waits until the service page answers, and stops it at the end.
public class Servicio : IDisposable
{
    public const string Url = "http://127.0.0.1:8080/IDVerificationWS.asmx";
    /// <summary>
    /// Because bash execs into start.sh, this process's Id is the script's own pid, which Dispose
    /// signals.
    /// </summary>
    Process start;

    public Servicio()
    {
        // Four directories above the test binary's folder; ./start.sh and tests/data.sql are
        // resolved relative to it.
        string raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        start = Process.Start(new ProcessStartInfo("bash", "-c \"exec ./start.sh tests/data.sql >/dev/null 2>&1\"") { WorkingDirectory = raiz, UseShellExecute = false });
        // Polls once a second. Any WebException before the three-minute deadline is retried; after
        // it, the exception is rethrown, so the fixture fails and no test runs.
        for (DateTime hasta = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
        {
            try { new WebClient().DownloadString(Url); return; }
            catch (WebException) { if (DateTime.Now > hasta) throw; }
        }
    }

    public void Dispose()
    {
        // Waits for the kill command itself, then gives the script up to ten seconds to exit,
        // without failing if it is still running.
        Process.Start("kill", "-TERM " + start.Id).WaitForExit();
        start.WaitForExit(10000);
    }
}

public class IDWebServiceTests : IClassFixture<Servicio>
{
    const string Ns = " http://wsid.idverify.example/id/";
    const string Persona = "20123456789", Persona2 = "27234567891", Sociedad = "30712345678";

    /// <summary>
    /// The args are spliced in unescaped, so callers must pass well-formed XML fragments.
    /// </summary>
    static DataSet Soap(string metodo, string args)
    {
        string sobre = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + metodo + " xmlns=\"" + Ns + "\">" + args + "</" + metodo + "></soap:Body></soap:Envelope>";
        using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
        {
            wc.Headers["Content-Type"] = "text/xml; charset=utf-8";
            wc.Headers["SOAPAction"] = "\"" + Ns + metodo + "\"";
            XDocument doc = XDocument.Parse(wc.UploadString(Servicio.Url, sobre));
            DataSet ds = new DataSet();
            // The schema must be loaded before the diffgram so that ReadXml in DiffGram mode has
            // table definitions to fill; Single throws unless the response holds exactly one of
            // each.
            ds.ReadXmlSchema(doc.Descendants(XName.Get("schema", "http://www.w3.org/2001/XMLSchema")).Single().CreateReader());
            ds.ReadXml(doc.Descendants(XName.Get("diffgram", "urn:schemas-microsoft-com:xml-diffgram-v1")).Single().CreateReader(), XmlReadMode.DiffGram);
            return ds;
        }
    }

    static DataSet Request(string usuario, string cuit)
    {
        // The password is always "x"; only the user and cuit vary.
        return Soap("IDVerification_Request", "<username>" + usuario + "</username><password>x</password><IDNumber>" + cuit + "</IDNumber>");
    }

    static string[] Cuits(DataTable tabla)
    {
        // The cast to string throws if a row's cuit is DBNull.
        return tabla.Rows.Cast<DataRow>().Select(r => (string)r["cuit"]).OrderBy(c => c).ToArray();
    }

    [Fact]
    public void IDVerification_Request_devuelve_las_cinco_tablas_del_cuit()
    {
        DataSet ds = Request("request", Persona);
        Assert.Equal(new[] { "Bancos", "Domicilios", "Empresas", "Personales", "Sociedades" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
        Assert.Equal(new[] { Persona, Persona }, Cuits(ds.Tables["Bancos"]));
        // Skip(1) excludes Bancos, the first table, because it holds two rows for the cuit rather
        // than one.
        Assert.All(ds.Tables.Cast<DataTable>().Skip(1), t => Assert.Equal(new[] { Persona }, Cuits(t)));
        foreach (string desconocido in new[] { "99999999999", "" })
            Assert.All(Request("request", desconocido).Tables.Cast<DataTable>(), t => Assert.Empty(t.Rows));
    }

    [Fact]
    public void Reporte_Consultas_lista_las_consultas_del_usuario_en_el_rango()
    {
        // Beto's query must not appear in ana's report, and ana's two queries fall inside the
        // window from yesterday to tomorrow.
        Request("ana", Persona);
        Request("ana", Persona2);
        Request("beto", Sociedad);
        string ayer = DateTime.Today.AddDays(-1).ToString("s"), manana = DateTime.Today.AddDays(1).ToString("s");
        DataSet ds = Soap("Reporte_Consultas", "<username>ana</username><password>x</password><dtDesde>" + ayer + "</dtDesde><dtHasta>" + manana + "</dtHasta>");
        Assert.Equal(new[] { Persona, Persona2 }, Cuits(ds.Tables["Consultas"]));
        // A range entirely in the past must return none of today's queries.
        ds = Soap("Reporte_Consultas", "<username>ana</username><password>x</password><dtDesde>2020-01-01T00:00:00</dtDesde><dtHasta>2020-12-31T00:00:00</dtHasta>");
        Assert.Empty(ds.Tables["Consultas"].Rows);
    }

    [Fact]
    public void Estructura_Societaria_lista_los_socios_de_la_sociedad()
    {
        Assert.Equal(new[] { Persona, Persona2 }, Cuits(Soap("Estructura_Societaria", "<username>x</username><password>x</password><IDNumber>" + Sociedad + "</IDNumber>").Tables["Estructura_Societaria"]));
        // A person's cuit has no partners, so the table comes back empty.
        Assert.Empty(Soap("Estructura_Societaria", "<username>x</username><password>x</password><IDNumber>" + Persona + "</IDNumber>").Tables["Estructura_Societaria"].Rows);
    }

    [Fact]
    public void IDVerification_XMLRequest_devuelve_las_cinco_secciones_en_ISO_8859_1()
    {
        // Called in-process rather than over HTTP, so the test process itself must reach the data
        // behind the service.
        string xml = new IDWebService().IDVerification_XMLRequest("x", "x", Persona);
        Assert.StartsWith("<?xml version='1.0' encoding='ISO-8859-1'?><Pellerel>", xml);
        XElement raiz = XDocument.Parse(xml).Root;
        // Expects two tt sections followed by tt1 through tt4, each carrying a cuit child.
        Assert.Equal(new[] { "tt", "tt", "tt1", "tt2", "tt3", "tt4" }, raiz.Elements().Select(e => e.Name.LocalName));
        Assert.All(raiz.Elements(), e => Assert.Equal(Persona, (string)e.Element("cuit")));
    }

    [Fact]
    public void Las_consultas_de_una_seccion_devuelven_su_tabla()
    {
        // Each key is also the table name the returned DataSet must contain.
        var consultas = new Dictionary<string, Func<IDWebService, DataSet>>
        {
            { "Domicilios", ws => ws.IDVerification_Domicilios("x", "x", Persona) },
            { "Bancos", ws => ws.IDVerification_Bancos("x", "x", Persona) },
            { "Relaciones_Laborales", ws => ws.IDVerification_Relaciones_Laborales("x", "x", Persona) },
            { "Relaciones_Personales", ws => ws.IDVerification_Relaciones_Personales("x", "x", Persona) },
            { "Relaciones_Societarias", ws => ws.IDVerification_Relaciones_Societarias("x", "x", Persona) },
        };
        foreach (var consulta in consultas)
            Assert.Equal(consulta.Key == "Bancos" ? new[] { Persona, Persona } : new[] { Persona }, Cuits(consulta.Value(new IDWebService()).Tables[consulta.Key]));
    }

    [Fact]
    public void VDO3XML2File_agrega_o_sobrescribe()
    {
        // GetTempFileName creates an empty file, so the first write starts at the top of the file.
        string archivo = Path.GetTempFileName();
        IDWebService ws = new IDWebService();
        ws.VDO3XML2File(archivo, "uno");
        ws.VDO3XML2File(archivo, "dos");
        Assert.Equal(new[] { "uno", "dos" }, File.ReadAllLines(archivo));
        // Passing true replaces the file's contents instead of appending a line.
        ws.VDO3XML2File(archivo, "tres", true);
        Assert.Equal(new[] { "tres" }, File.ReadAllLines(archivo));
        File.Delete(archivo);
    }
}
