using System;
using System.Web.Mvc;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    /// <summary>
    /// Контроллер для обработки запросов к  пейджингу списка.
    /// Это вспомогательный функционал для выбора тестовых заданий
    /// В ролевой модели Учителя.
    /// </summary>
    [ChildActionOnly]
    [Authorize(Roles = "admin, teacher")]
    public class PageController : Controller
    {
        /// <summary>
        /// Обработать запрос к отрисовке пейджинга
        /// Контроллер срабатывает, если указанные в ассоциациях Web.Config параметры выполняются. 
        /// </summary>
        /// <param name="page">Номер страницы списка</param>
        /// <param name="itemsOnPage">Кол-во записей на странице</param>
        /// <param name="controler">Контроллер, который вызывает пейджинг</param>
        /// <param name="view">Представление, на котором вызывается пейджинг</param>
        /// <param name="id">Дополнительный id. Может использоваться для выбора</param>
        /// <param name="order">Параметры сортировки в списке</param>
        /// <returns>
        /// Вход для обработки в контроллере
        /// </returns>
        public ActionResult Index(int? page, int itemsOnPage, string controler, string view, int? id, string order)
        {
            // A missing page number means the first page.
            int realPage = page ?? 1;
            // The count is rounded up so a partial last page counts. E.g. 23 records at 10 per
            // page gives 3 pages, and 0 records gives 0. itemsOnPage must be above zero.
            ViewBag.Pages = (int)Math.Ceiling((double)CheckControler(controler, id) / itemsOnPage); //Количество страниц в пагинации. 
            ViewBag.CurrentPage = realPage;         
            ViewBag.Id = id;
            ViewBag.View = view;                        
            ViewBag.Order = order;

            if(Request.IsAjaxRequest())
                return PartialView();        
                return View();
        }

        //Определить количество записей в моделях
        private int CheckControler(string controler, int? id)
        {
            int count = 0;
            // Any other controller name leaves the count at 0, so there are no pages.
            switch (controler)
            {
                case "User":
                    // User paging counts only users of role id 3.
                    Role role = new RoleDao().GetById(3);
                     count = new UserDao().GetByRole(role).Count;
                    break;
                case "Article":
                    count = new ArticleDao().GetAll().Count;
                    break;
                case "Chapter":
                    count = new ChapterDao().GetAll().Count;                    
                    break;
                case "Question":
                    count = new QuestionDao().GetAll().Count;
                    break;
                case "Test":
                    // With an id, the count is limited to that user's tests, matching the per-user
                    // test list.
                    if (id == null)
                        count = new TestDao().GetAll().Count;
                    else
                        count = new TestDao().GetByUser(new UserDao().GetById(id.Value)).Count;
                    break;
            }
            // Side effect: the view also receives the controller name from here.
            ViewBag.Controler = controler;
            return count;
        }
    }
}
