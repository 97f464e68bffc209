using DataAccess.Dao;
using DataAccess.Model;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// Admin page for menu pane
    /// </summary>
    [Authorize(Roles = "admin")]
    [ChildActionOnly]
    public class MenuController : Controller
    {
        /// <summary>
        /// Renders the menu pane
        /// </summary>
        /// 
        /// <returns>Menu pane</returns>
        public ActionResult Index()
        {
            // ChildActionOnly on the class means this menu renders only from another view's child
            // action call, never from a direct URL.
            if (Request.IsAjaxRequest())
                return PartialView();
            return View();
        }
    }
}
