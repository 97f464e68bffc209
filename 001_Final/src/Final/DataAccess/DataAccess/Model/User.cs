/*
 * User entity with login data, personal details, Role and State. Two computed properties query the
 * user's tests through new DAOs on every read: Score averages all grades, and Worthy checks every
 * chapter for at least five tests with a mean grade of 2.5 or lower.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using DataAccess.Class;
using DataAccess.Dao;
using DataAccess.Interface;

namespace DataAccess.Model
{
    public class User : IEntity
    {
        public virtual int Id { get; set; }

        [Required(ErrorMessage = "Login je vyžadován!")]
        public virtual string Login { get; set; }

        [Required(ErrorMessage = "Heslo je vyžadováno!")]
        public virtual string Password { get; set; }

        /// <summary>
        /// Compare makes model validation fail unless ConfirmPassword equals Password.
        /// </summary>
        [NotMapped]
        [Compare("Password", ErrorMessage = "Heslo se neshoduje!")]
        public string ConfirmPassword { get; set; }

        [NotMapped]
        public string CurrentPassword { get; set; }

        [Required(ErrorMessage = "Jméno je vyžadováno!")]
        public virtual string Name { get; set; }

        [Required(ErrorMessage = "Příjmení je vyžadováno!")]
        public virtual string Surname { get; set; }

        [Required(ErrorMessage = "Pohlaví je vyžadováno!")]
        [CustomRange(new string[] { "Žena", "Muž" }, ErrorMessage = "Zadejte pohlaví ze seznamu!")]
        public virtual string Gender { get; set; }

        [EmailAddress(ErrorMessage = "Zadejte Email ve správném tvaru!")]
        public virtual string Email { get; set; }

        /// <summary>
        /// Backing value for Score. It is returned unchanged when the user has no tests, which
        /// means 0 by default or whatever the setter last stored.
        /// </summary>
        [NotMapped]
        private float _score;

        [NotMapped]
        public virtual float Score
        {
            get
            {
                // Reloads the user by Id in a new session and averages every test grade. Grades 1,
                // 2 and 4 give 7 / 3 ≈ 2.33, which also replaces _score.
                var testDao = new TestDao();
                var userDao = new UserDao();
                var us = userDao.GetById(Id);
                var tests = testDao.GetByUser(us);
                var total = tests.Sum(test => test.Grade);
                if (tests.Count != 0) _score = total/tests.Count;
                return _score;
            }
            set { _score = value; }
        }

        [NotMapped]
        public virtual bool Worthy
        {
            get
            {
                var chapterDao = new ChapterDao();
                var chapters = chapterDao.GetAll();
                // A chapter passes when it has at least 5 of this user's tests with a mean of at
                // most 2.5; grades 2, 3, 2, 3, 2 give 12 / 5 = 2.4 and pass. With no tests the
                // mean is 0 / 0 = NaN, but the count check has already failed.
                var result = chapters.Select(chapter => new TestDao().GetByChapterAndUser(new UserDao().GetById(Id), chapter)).Select( tests =>
                {
                    var sum = tests.Aggregate((float) 0, (current, test) => current + test.Grade);
                    var average = sum/tests.Count;
                    return tests.Count >= 5 &&  average <= 2.5f;
                });
                var worthyChapters = result.Count(worthy => worthy);
                // Every chapter must pass, so one failing chapter makes Worthy false. With no
                // chapters at all, 0 == 0 makes it true.
                return worthyChapters == chapters.Count;
            }
        }
        public virtual DateTime RegistrationDate { get; set; }

        public virtual int State { get; set; }

        public virtual Role Role { get; set; }
    }
}
