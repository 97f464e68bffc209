/*
 * Serves the student area's home and help pages. Each action returns a partial view for an Ajax
 * request and a full view otherwise.
 */
using System;
using System.Web.Mvc;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;

namespace PRIPO_v02.Areas.Student.Controllers
{
    [Authorize]
    public class HomeController : Controller
    {
        // Get :  Student/home/index
        public ActionResult Index()
        {
            if (Request.IsAjaxRequest()) {
                return PartialView();
            }

            return View();
        }

      
              // Get :  Student/home/help
        public ActionResult Help()
        {
            if (Request.IsAjaxRequest()) {
                return PartialView();
            }

            return View();
        }
    }
}
