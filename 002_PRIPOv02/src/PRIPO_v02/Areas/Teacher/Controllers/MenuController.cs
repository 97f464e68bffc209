using System.Web.Mvc;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    /// <summary>
    /// Контроллер для обработки запросов к меню.
    /// Это вспомогательный функционал для выбора кнопок
    /// Навигации в ролевой модели Учителя.
    /// </summary>
    [ChildActionOnly]
    [Authorize(Roles = "admin, teacher")]
    public class MenuController : Controller
    {
        /// <summary>
        /// Обработать запрос к  стартовой странице.
        /// Контроллер срабатывает, если указанные в ассоциациях Web.Config параметры выполняются. 
        /// Например, при Ajax-запросе к контроллеру - /Controler/_ActionName.
        /// Это позволяет реализовывать условия и циклы вывода в коде View.
        /// </summary>
        /// <returns>
        /// Вход для обработки в контроллере
        /// </returns>
        public ActionResult Index()
        {
            // ChildActionOnly means this runs only while another view renders, so the Ajax check
            // sees the outer page's request headers.
            if (Request.IsAjaxRequest())
                return PartialView();
            return View();
        }
  }
}
