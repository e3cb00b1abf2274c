/*
 * Declares a web service whose only operation is a sample method; it has no session checks,
 * tracking or JSONP handling.
 */
using System.Web;
using System.Web.Services;
using System.ComponentModel;
using SOLDERA.Web.BLL;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.Util;
using torsatra.Common.DTO.Jober.Security;
using System.Web.Script.Services;


namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class SynchronizeService : System.Web.Services.WebService
    {

        [WebMethod]
        public string HelloWorld()
        {
            // Returns a fixed greeting that depends on no input or state.
            return "Hello World";
        }

    }
}
