using DataAccess.Dao;
using DataAccess.Model;
using System.Linq;
using System.Web.Mvc;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System;
using PRIPO_v02.Class;

namespace PRIPO_v02.Areas.Student.Controllers
{
    [Authorize]
    public class ChapterController : Controller
    {
        // GET: Student/Chapters
        public ActionResult Index(int? page)
        {
            int currentPage = page ?? 1;
            int numPages;

            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 8;

            IList<Chapter> chapters = new ChapterDao().GetChaptersPaged(8, currentPage, out numPages);
            TestHelper.ClearTests(new UserDao().GetByLogin(User.Identity.Name).Id);
            if (Request.IsAjaxRequest())
                return PartialView(chapters);

            return View(chapters);
        }
        // GET : Student/Chapter/search
        public JsonResult SearchRecords(string query)
        {
            // The source, the number of records in JSON not important
            IList<Chapter> firms = new ChapterDao().SearchChapters(query);
            IList<string> responses = firms.Cast<Chapter>()
                            .Select(chapter => chapter.Name)
                            .ToList<string>();

            // To keep the response unique
            IList<string> fr = new List<string>();

            // If you have to break the loop, use foreach loop as LINQ would iterate over entire collection
            foreach(var response in responses.Where(response => !fr.Contains(response))) {
            	fr.Add(response);
            }

            JsonResult json = Json(fr, JsonRequestBehavior.AllowGet);
            return json;
        }
        public ActionResult Search(string phrase)
        {
            IList<Chapter> chapterlist = new ChapterDao().SearchChapters(phrase);

            if (Request.IsAjaxRequest()) {
                return PartialView("Index", chapterlist);
            }

            return View("Index",chapterlist);
        }

        public ActionResult Detail(int id) {

            Chapter chapter = new ChapterDao().GetById(id);

            if (Request.IsAjaxRequest()) {
                return PartialView(chapter);
            }

            return View(chapter);
        }

        // Download for chapter
        public FileResult Download(int id)
        {
            Chapter chapter = new ChapterDao().GetById(id);   
            string filepath = Path.Combine(Server.MapPath("~/Uploads/Presentations/"), Path.GetFileName(chapter.Presentation));
            return File(filepath, MimeMapping.GetMimeMapping(filepath), chapter.Presentation);
        }
    }
}
