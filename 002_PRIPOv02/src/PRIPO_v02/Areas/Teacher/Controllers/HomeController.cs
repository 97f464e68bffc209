using System.Web.Mvc;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    /// <summary>
    /// Контроллер для обработки запросов к домашней странице.
    /// Это вспомогательная страница выбора опций для Учителя.
    /// </summary>
    [Authorize(Roles = "admin, teacher")]
    public class HomeController : Controller
    {
        /// <summary>
        /// Обработать запрос к домашней странице. 
        /// Контроллер срабатывает, если указанные в ассоциациях Web.Config параметры выполняются. 
        /// Например, для перехода с главной страницы - http://localhost:8888/. 
        /// В остальныхх случаях данный контроллер не срабатывает
        /// </summary>
        /// <returns>
        /// Вход для обработки в контроллере
        /// </returns>
        public ActionResult Index()
        {
            // An Ajax request (X-Requested-With header) gets the view without the layout, so the
            // markup can be inserted into a page already loaded.
            if (Request.IsAjaxRequest())
                return PartialView();    
            return View();
        }
        /// <summary>
        /// Follows the same rule as Index: partial markup for Ajax calls, full page with layout
        /// otherwise.
        /// </summary>
        public ActionResult Help()
        {
            if (Request.IsAjaxRequest())
                return PartialView();
            return View();
        }
    }
}
