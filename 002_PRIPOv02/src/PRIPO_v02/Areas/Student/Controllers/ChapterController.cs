/*
 * Lets signed-in students page through chapters eight at a time, search them by phrase, fetch
 * distinct chapter names for autocomplete, open one chapter and download its presentation file.
 * Listing, search and detail return a partial view for Ajax requests and a full view otherwise;
 * search reuses the Index view. Every listing request also calls TestHelper.ClearTests for the
 * current user.
 */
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
            int totalItems;

            ViewBag.CurrentPage = currentPage;
            // The page size of 8 here must match the size passed to GetChaptersPaged, or the pager
            // and the data disagree.
            ViewBag.ItemsOnPage = 8;

            IList<Chapter> chapters = new ChapterDao().GetChaptersPaged(8, currentPage, out totalItems);
            // The current user is looked up by the authenticated login name, and this runs on
            // every listing request, Ajax or not.
            TestHelper.ClearTests(new UserDao().GetByLogin(User.Identity.Name).Id);
            if (Request.IsAjaxRequest())
                return PartialView(chapters);

            return View(chapters);
        }
        // GET : Student/Chapter/search
        public JsonResult SearchRecords(string query)
        {
            // The source, the number of records in JSON not important
            IList<Chapter> chapters = new ChapterDao().SearchChapters(query);
            IList<string> responses = chapters
                            .Select(chapter => chapter.Name)
                            .ToList();

            // To keep the response unique
            IList<string> uniqueResponses = new List<string>();

            // If you have to break the loop, use foreach loop as LINQ would iterate over entire collection
            foreach(var response in responses.Where(response => !uniqueResponses.Contains(response))) {
            	uniqueResponses.Add(response);
            }

            // AllowGet is needed because MVC refuses to return JSON to a GET request by default.
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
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
            // Path.GetFileName keeps only the file-name part of the stored Presentation value, so
            // the file is looked for directly in Uploads/Presentations; the full stored value
            // becomes the download name.
            string filepath = Path.Combine(Server.MapPath("~/Uploads/Presentations/"), Path.GetFileName(chapter.Presentation));
            return File(filepath, MimeMapping.GetMimeMapping(filepath), chapter.Presentation);
        }
    }
}
