using System.Web.Mvc;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// Admin homepage
    /// </summary>
    [Authorize(Roles = "admin")]
    public class HomeController : Controller
    {
        /// <summary>
        /// Main dashboard page
        /// </summary>
        /// 
        /// <returns>Index</returns>
        public ActionResult Index()
        {
            // AJAX requests get the page without the layout so it can be loaded into an existing
            // pane; Help below does the same.
            if (Request.IsAjaxRequest())
                return PartialView();
            return View();
        }

        /// <summary>
        /// Help page
        /// </summary>
        /// 
        /// <returns>Help</returns>
        public ActionResult Help()
        {
            if (Request.IsAjaxRequest())
                return PartialView();
            return View();
        }
    }
}
