/*
 * Drives the site's start page, sign-in, sign-out and registration through Site sessions and
 * checks the address each request ends on and the page text it returns. It then reads the database
 * through the DAO classes to confirm what registration stored. Users get unique logins from
 * Site.Unique, and these tests show role numbers 2 and 3 landing on the teacher and student home
 * pages. The last three tests call PasswordHash and TestHelper directly, covering hashing, answer
 * comparison and grade mapping without any request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;
using Xunit;

namespace Tests
{
    public class StartAndSignInTests
    {
        [Fact]
        public void StartServesTheLoginForm()
        {
            // A fresh Site has no sign-in, so the root address must serve the login form that
            // posts to /Home/Login.
            var page = new Site().Get("/");
            Assert.Contains("<form action=\"/Home/Login\" method=\"post\">", page);
        }

        [Fact]
        public void AdminSignsInLandsOnAdminHomeAndSignsOut()
        {
            var site = Site.SignIn("admin", "admin");
            Assert.Equal("/Admin/Home", site.Url);

            // After Logout the same session must lose access: asking for the admin home then ends
            // at the root with a ReturnUrl query, the sign-in redirect.
            site.Get("/Home/Logout");
            site.Get("/Admin/Home");
            Assert.StartsWith("/?ReturnUrl=", site.Url);
        }

        [Fact]
        public void SignInRefusesWrongPasswordUnknownLoginRegisteredAndDeactivated()
        {
            // These two accounts exist but may not sign in: one is left in the Registered state
            // and one in state 2, which the refusal cases below pair with the deactivated message.
            var registered = Site.CreateUser(Site.Unique("reg"), "heslo", 3, State.Registered);
            var deactivated = Site.CreateUser(Site.Unique("deact"), "heslo", 3, 2);

            var cases = new Dictionary<string, string[]>
            {
                { "Špatné uživatelské jméno nebo heslo", new[] { "admin", "spatne" } },
                { "Špatné uživatelské jméno nebo heslo ", new[] { Site.Unique("nikdo"), "heslo" } },
                { "Váš účet zatím nebyl aktivován", new[] { registered.Login, "heslo" } },
                { "Váš účet byl deaktivován", new[] { deactivated.Login, "heslo" } }
            };
            foreach (var refusal in cases)
            {
                // Each case uses its own Site so no sign-in carries over between cases, and every
                // refusal must leave the session on the root page.
                var site = new Site();
                var page = site.Post("/Home/Login", "login", refusal.Value[0], "password", refusal.Value[1]);
                Assert.Equal("/", site.Url);
                Assert.Contains(refusal.Key.Trim(), page);
            }
        }

        [Fact]
        public void StudentLandsOnStudentHomeAndIsKeptOutOfAdminAndTeacher()
        {
            var student = Site.CreateUser(Site.Unique("student"), "heslo", 3);
            var site = Site.SignIn(student.Login, "heslo");
            Assert.Equal("/Student/Home", site.Url);

            site.Get("/Admin/Home");
            Assert.Equal("/Student/Home", site.Url);
            site.Get("/Teacher/Home");
            Assert.Equal("/Student/Home", site.Url);
        }

        [Fact]
        public void TeacherLandsOnTeacherHome()
        {
            var teacher = Site.CreateUser(Site.Unique("teacher"), "heslo", 2);
            Assert.Equal("/Teacher/Home", Site.SignIn(teacher.Login, "heslo").Url);
        }

        [Fact]
        public void RegisterStoresAWaitingStudentWhoSignsInOnceActivated()
        {
            var login = Site.Unique("novy");
            var page = new Site().Post("/Home/Register", "Login", login, "Password", "tajne", "ConfirmPassword", "tajne",
                "Name", "Eva", "Surname", "Nová", "Gender", "Žena", "Email", login + "@example.com");
            Assert.Contains("Registrace proběhla úspěšně", page);

            var userDao = new UserDao();
            var user = userDao.GetByLogin(login);
            Assert.Equal("student", user.Role.Identificator);
            Assert.Equal(State.Registered, user.State);
            // Registration stamps the current time, and five minutes of slack covers the run time.
            Assert.True((DateTime.Now - user.RegistrationDate).TotalMinutes < 5);
            // The password is stored as a hash that PasswordHash validates, not as the typed text.
            Assert.True(PasswordHash.ValidatePassword("tajne", user.Password));
            // A Registered student is sent back to the root on sign-in until its state is set to
            // Active below.
            Assert.Equal("/", Site.SignIn(login, "tajne").Url);

            user.State = State.Active;
            userDao.Update(user);
            Assert.Equal("/Student/Home", Site.SignIn(login, "tajne").Url);
        }

        [Fact]
        public void RegisterRefusesTakenLoginAndEmail()
        {
            var taken = Site.CreateUser(Site.Unique("obsazeny"), "heslo", 3);
            var other = Site.Unique("jiny");

            var page = new Site().Post("/Home/Register", "Login", taken.Login, "Password", "a", "ConfirmPassword", "a",
                "Name", "A", "Surname", "B", "Gender", "Muž", "Email", other + "@example.com");
            Assert.Contains("Uživatelské jméno " + taken.Login + " již je v databázi", page);

            page = new Site().Post("/Home/Register", "Login", other, "Password", "a", "ConfirmPassword", "a",
                "Name", "A", "Surname", "B", "Gender", "Muž", "Email", taken.Email);
            Assert.Contains("Email " + taken.Email + " již je v databázi", page);
            // Neither refused registration may create an account, checked on the login that was
            // still free.
            Assert.Null(new UserDao().GetByLogin(other));
        }

        [Fact]
        public void DashboardsShowNewestArticlesHelpAndMenu()
        {
            var author = Site.CreateUser(Site.Unique("autor"), "heslo", 2);
            // Eleven unique titles, indexed 0 to 10.
            var titles = Enumerable.Range(0, 11).Select(i => Site.Unique("Clanek" + i)).ToList();
            // Every new article is dated after the newest stored one, or after now when the table
            // is empty: one day later plus i minutes. Title 10 is therefore the newest in the
            // whole table and title 0 the oldest of the new ones.
            var newest = new ArticleDao().GetAll().Select(a => a.AddedDate).DefaultIfEmpty(DateTime.Now).Max();
            for (var i = 0; i < titles.Count; i++)
                new ArticleDao().Create(new Article { Title = titles[i], Text = "Text", AddedDate = newest.AddDays(1).AddMinutes(i), User = author });

            var admin = Site.SignIn("admin", "admin");
            var page = admin.Get("/Admin/Home");
            // Admin and teacher dashboards are expected to list the five newest articles (titles 6
            // to 10 but not 5), while the student one lists ten (titles 1 to 10 but not 0).
            Assert.Contains(titles[10], page);
            Assert.Contains(titles[6], page);
            Assert.DoesNotContain(titles[5], page);
            Assert.Contains("href=\"/Admin/User\"", page);
            Assert.Contains("Nápověda", admin.Get("/Admin/Home/Help"));

            var teacher = Site.SignIn(author.Login, "heslo");
            page = teacher.Get("/Teacher/Home");
            Assert.Contains(titles[6], page);
            Assert.DoesNotContain(titles[5], page);
            Assert.Contains("Nápověda", teacher.Get("/Teacher/Home/Help"));

            var student = Site.SignIn(Site.CreateUser(Site.Unique("ctenar"), "heslo", 3).Login, "heslo");
            page = student.Get("/Student/Home");
            Assert.Contains(titles[1], page);
            Assert.DoesNotContain(titles[0], page);
            Assert.Contains("href=\"/Student/Test/IndexAll\"", page);
            Assert.Contains("Nápověda", student.Get("/Student/Home/Help"));
        }

        [Fact]
        public void PasswordHashIsSaltedAndChecksThePassword()
        {
            var first = PasswordHash.CreateHash("heslo");
            // Two hashes of the same password differ because of the salt, yet each validates. A
            // change of case fails, and a plain password passed as the hash is rejected.
            Assert.NotEqual(first, PasswordHash.CreateHash("heslo"));
            Assert.True(PasswordHash.ValidatePassword("heslo", first));
            Assert.False(PasswordHash.ValidatePassword("Heslo", first));
            Assert.False(PasswordHash.ValidatePassword("heslo", "heslo"));
        }

        private static IList<Answer> Answers(params string[] texts)
        {
            return texts.Select(text => new Answer { Text = text }).ToList();
        }

        [Fact]
        public void CompareGradesTickedAndTypedAnswers()
        {
            // Ticked answers match as a set in any order, a missing one fails, and two empty lists
            // match. Typed answers ignore case and diacritics, so Plzeň equals plzen. An unknown
            // type name never matches.
            Assert.True(TestHelper.Compare(Answers("Praha", "Brno"), Answers("Brno", "Praha"), "Zaškrtávací"));
            Assert.False(TestHelper.Compare(Answers("Praha", "Brno"), Answers("Praha"), "Zaškrtávací"));
            Assert.False(TestHelper.Compare(Answers("Praha"), Answers("Brno"), "Zaškrtávací"));
            Assert.True(TestHelper.Compare(Answers(), Answers(), "Zaškrtávací"));
            Assert.True(TestHelper.Compare(Answers("Plzeň"), Answers("plzen"), "Doplňovací"));
            Assert.False(TestHelper.Compare(Answers("Plzeň"), Answers("Ostrava"), "Doplňovací"));
            Assert.False(TestHelper.Compare(Answers("Plzeň"), Answers("Plzeň"), "Jiný"));
        }

        [Fact]
        public void GetGradeMapsTheShareOfRightAnswers()
        {
            // Boundaries of the mapping from share of right answers to grade: 1 and 0.9 give 1,
            // 0.85 gives 1.5, 0.7 gives 2, 0.6 gives 2.5, 0.5 gives 3, and 0.49 already drops to
            // 4.
            Assert.Equal(1f, TestHelper.GetGrade(1f));
            Assert.Equal(1f, TestHelper.GetGrade(9 / 10f));
            Assert.Equal(1.5f, TestHelper.GetGrade(0.85f));
            Assert.Equal(2f, TestHelper.GetGrade(7 / 10f));
            Assert.Equal(2.5f, TestHelper.GetGrade(0.6f));
            Assert.Equal(3f, TestHelper.GetGrade(0.5f));
            Assert.Equal(4f, TestHelper.GetGrade(0.49f));
        }
    }
}
