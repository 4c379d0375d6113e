using System.Text;
using System.Web.Mvc;

namespace MvcApplication1.Controllers
{
	public class ThemeControllerBase : Controller
	{
		// The forum's GET actions answer in JSON, which MVC blocks on GET unless allowed.
		protected override JsonResult Json(object data, string contentType, Encoding contentEncoding, JsonRequestBehavior behavior)
		{
			return base.Json(data, contentType, contentEncoding, JsonRequestBehavior.AllowGet);
		}
	}
}
