/*
 * Chapter entity holding its content and the number of questions a test on it should use. Two
 * computed properties query the database on each read to compare that number with the questions
 * stored for the chapter.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Mvc;
using DataAccess.Dao;
using DataAccess.Interface;

namespace DataAccess.Model
{
    public class Chapter : IEntity
    {
        public virtual int Id { get; set; }
        [Required(ErrorMessage = "Zadejte název Kapitoly!")]
        public virtual string Name { get; set; }

        [Required(ErrorMessage = "Zadejte klíčová slova pro Kapitolu!")]
        public virtual string Keywords { get; set; }

        public virtual string Description { get; set; }

        [Required(ErrorMessage = "Zadejte obsah Kapitoly!")]
        [AllowHtml]
        public virtual string ChapterContent { get; set; }

        public virtual string Presentation { get; set; }

        [Required(ErrorMessage = "Zadejte počet otázek testu Kapitoly!")]
        public virtual int NumberOfQuestions { get; set; }

        [NotMapped]
        public virtual int ActualQuestions
        {
            get
            {
                // Each read creates two new DAOs, each opening its own session, reloads this
                // chapter by Id and counts its questions.
                var questionDao = new QuestionDao();
                var chapterDao = new ChapterDao();
                var chap = chapterDao.GetById(Id);
                var qs = questionDao.GetByChapter(chap);

                return qs.Count;
            }
        }

        [NotMapped]
        public virtual bool Enought
        {
            get
            {
                var questionDao = new QuestionDao();
                var chapterDao = new ChapterDao();
                var chap = chapterDao.GetById(Id);
                var qs = questionDao.GetByChapter(chap);

                // True when the chapter has at least NumberOfQuestions questions. With
                // NumberOfQuestions set to 10, 10 stored questions give true and 9 give false.
                return qs.Count >= NumberOfQuestions;
            }
        }
    }
}
