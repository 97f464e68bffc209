/*
 * Covers account management as the admin, a teacher and a student see it. That means creating,
 * editing, activating, deactivating, deleting and cleaning up users, changing roles and passwords,
 * and sorting users by score. Every request goes through a Site session. Most edits are sent by
 * PostForm, which posts back the inputs the edit page rendered with only the named fields changed,
 * so untouched values return as a browser would send them. After each action the test reloads the
 * user through UserDao to check what was stored, not only the message on the page.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 8, 9 and 15: users, students, own account</summary>
    public class UserTests
    {
        // posts the named inputs of the page with the given fields added or replaced
        private static string PostForm(Site site, string page, string url, params string[] changes)
        {
            // Only input tags whose name attribute comes before their value attribute are picked
            // up, and a name repeated on the page makes ToDictionary throw.
            var fields = Regex.Matches(page, "<input[^>]*? name=\"([^\"]+)\"[^>]*? value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // Changes come as name and value pairs: a name already on the page is overwritten and
            // a new one is added. An odd count throws on the missing value.
            for (var i = 0; i < changes.Length; i += 2)
                fields[changes[i]] = changes[i + 1];
            // Flattens the dictionary back into alternating names and values for Site.Post.
            return site.Post(url, fields.SelectMany(f => new[] { f.Key, f.Value }).ToArray());
        }

        private static Site Admin() => Site.SignIn("admin", "admin");

        private static User Stored(int id) => new UserDao().GetById(id);

        /// <summary>
        /// Creates an active student, then rewrites its state and moves its registration date back
        /// by the given days, so cleanup can be tested against account age.
        /// </summary>
        private static User Aged(int state, int days)
        {
            var user = Site.CreateUser(Site.Unique("stary"), "heslo", 3);
            user.State = state;
            user.RegistrationDate = DateTime.Now.AddDays(-days);
            new UserDao().Update(user);
            return user;
        }

        [Fact]
        public void AdminCreatesListsEditsAndSetsPasswordOfAUser()
        {
            var admin = Admin();
            var login = Site.Unique("novy");
            // roleId 2 makes the new account a teacher, which the sign-in confirms by landing on
            // the teacher home.
            var page = admin.Post("/Admin/User/Add", "Login", login, "Password", "tajne1", "ConfirmPassword", "tajne1",
                "Name", "Eva", "Surname", login, "Gender", "Žena", "Email", login + "@example.com", "roleId", "2");
            Assert.Contains("Účet byl úspěšně vytvořen", page);
            Assert.Equal("/Teacher/Home", Site.SignIn(login, "tajne1").Url);

            var user = new UserDao().GetByLogin(login);
            Assert.Contains(login, admin.Get("/Admin/User?order=upDate"));
            Assert.Contains(login, admin.Get("/Admin/User/Detail/" + user.Id));
            Assert.Contains(login, admin.Get("/Admin/User/Search?phrase=" + login));
            Assert.Contains(login, admin.Get("/Admin/User/SearchRecords?query=" + login));

            // The edit changes name, gender and role. The test expects the account to stay active,
            // keep its password hash and keep its registration date to within a second.
            page = PostForm(admin, admin.Get("/Admin/User/Edit/" + user.Id), "/Admin/User/Update",
                "Name", "Petr", "Gender", "Muž", "roleId", "3");
            Assert.Contains("Účet uživatele Petr " + login + " byl úspěšně upraven", page);
            var edited = Stored(user.Id);
            Assert.Equal("Petr", edited.Name);
            Assert.Equal("student", edited.Role.Identificator);
            Assert.Equal(State.Active, edited.State);
            Assert.True(PasswordHash.ValidatePassword("tajne1", edited.Password));
            Assert.True(Math.Abs((edited.RegistrationDate - user.RegistrationDate).TotalSeconds) < 1);

            // An admin setting another user's password is not asked for the current one, and the
            // role set by the edit survives the password change.
            page = admin.Get("/Admin/User/EditPassword/" + user.Id);
            Assert.DoesNotContain("CurrentPassword", page);
            page = PostForm(admin, page, "/Admin/User/UpdatePassword", "Password", "nove2", "ConfirmPassword", "nove2");
            Assert.Contains("Heslo bylo úspěšně změněno", page);
            Assert.Equal("student", Stored(user.Id).Role.Identificator);
            Assert.Equal("/Student/Home", Site.SignIn(login, "nove2").Url);
        }

        [Fact]
        public void AdminRefusesTakenLoginsDifferentConfirmationAndWrongCurrentPassword()
        {
            var admin = Admin();
            // A taken login is refused and the form is shown again, still offering the role
            // choice.
            var page = admin.Post("/Admin/User/Add", "Login", "admin", "Password", "a", "ConfirmPassword", "a",
                "Name", "A", "Surname", "B", "Gender", "Muž", "Email", "", "roleId", "3");
            Assert.Contains("uživatelské jméno admin již je v databázi", page);
            Assert.Contains("name=\"roleId\"", page);

            var login = Site.Unique("jiny");
            page = admin.Post("/Admin/User/Add", "Login", login, "Password", "a", "ConfirmPassword", "b",
                "Name", "A", "Surname", "B", "Gender", "Muž", "Email", "", "roleId", "3");
            Assert.Contains("Heslo se neshoduje!", page);
            // A mismatched confirmation leaves no account behind.
            Assert.Null(new UserDao().GetByLogin(login));

            var user = Site.CreateUser(Site.Unique("edit"), "heslo", 2);
            // Renaming to a taken login is refused. Posting the refusal page again with a free
            // login then succeeds, and the role stays teacher because no new roleId is sent.
            page = PostForm(admin, admin.Get("/Admin/User/Edit/" + user.Id), "/Admin/User/Update",
                "Login", "admin", "Gender", "Muž", "roleId", "2");
            Assert.Contains("Uživatelské jméno admin již je v databázi", page);
            page = PostForm(admin, page, "/Admin/User/Update", "Login", user.Login + "x", "Gender", "Muž");
            Assert.Contains("byl úspěšně upraven", page);
            Assert.Equal("teacher", Stored(user.Id).Role.Identificator);

            // A role 1 user changing its own password must give the current one. A wrong one is
            // refused, and the stored hash still validates the old password.
            var own = Site.CreateUser(Site.Unique("spravce"), "heslo", 1);
            var site = Site.SignIn(own.Login, "heslo");
            page = PostForm(site, site.Get("/Admin/User/EditPassword/" + own.Id), "/Admin/User/UpdatePassword",
                "CurrentPassword", "spatne", "Password", "nove", "ConfirmPassword", "nove");
            Assert.Contains("Heslo nesouhlasí", page);
            Assert.True(PasswordHash.ValidatePassword("heslo", Stored(own.Id).Password));
        }

        [Fact]
        public void RegisteredAccountSignsInOnceActivatedAndNotAfterDeactivation()
        {
            var login = Site.Unique("reg");
            new Site().Post("/Home/Register", "Login", login, "Password", "tajne", "ConfirmPassword", "tajne",
                "Name", "Eva", "Surname", "Nová", "Gender", "Žena", "Email", login + "@example.com");
            var user = new UserDao().GetByLogin(login);
            var admin = Admin();

            // The same account goes through activation, a successful sign-in, deactivation and a
            // refused sign-in, in that order.
            Assert.Contains("byl úspěšně aktivován", admin.Post("/Admin/User/ActivateAcount", "userId", user.Id.ToString()));
            Assert.Equal("/Student/Home", Site.SignIn(login, "tajne").Url);
            Assert.Contains("byl úspěšně deaktivován", admin.Post("/Admin/User/DeactivateAcount", "userId", user.Id.ToString()));
            Assert.Contains("Váš účet byl deaktivován", new Site().Post("/Home/Login", "login", login, "password", "tajne"));

            var waiting = Site.CreateUser(Site.Unique("ceka"), "heslo", 3, State.Registered);
            // Bulk activation turns every waiting account active, so a second call right after
            // finds none left and says so.
            Assert.Contains("Všichni registrovaní uživatelé byli úspěšně aktivováni", admin.Post("/Admin/User/ActivateAllRegisteredAcounts"));
            Assert.Equal(State.Active, Stored(waiting.Id).State);
            Assert.Contains("Nebyl nalezen žádný neaktivovaný účet", admin.Post("/Admin/User/ActivateAllRegisteredAcounts"));
        }

        [Fact]
        public void RoleChangeTakesEffectAtTheNextRequest()
        {
            var user = Site.CreateUser(Site.Unique("povyseny"), "heslo", 3);
            var site = Site.SignIn(user.Login, "heslo");
            // Before the role change the student is sent back from the teacher home.
            site.Get("/Teacher/Home");
            Assert.Equal("/Student/Home", site.Url);

            var page = Admin().Post("/Admin/User/UpdateRole", "userId", user.Id.ToString(), "roleId", "2");
            // The expected message carries the name Jan, the name the user was created with. The
            // session that was already signed in then reaches the teacher home on its next request
            // without signing in again.
            Assert.Contains("Role uživatele Jan " + user.Login + " byla úspěšně změněna", page);
            site.Get("/Teacher/Home");
            Assert.Equal("/Teacher/Home", site.Url);
        }

        [Fact]
        public void ListingCleansUpStaleAccounts()
        {
            // Listing users removes old accounts: a Registered one 31 days old and a state 2 one
            // 361 days old are deleted, while ones 29 and 300 days old stay.
            var oldRegistered = Aged(State.Registered, 31);
            var oldDeactivated = Aged(2, 361);
            var newRegistered = Aged(State.Registered, 29);
            var newDeactivated = Aged(2, 300);

            Assert.Contains("Uživatelské účty byly úspěšně vyčištěny", Admin().Get("/Admin/User"));
            Assert.Null(Stored(oldRegistered.Id));
            Assert.Null(Stored(oldDeactivated.Id));
            Assert.NotNull(Stored(newRegistered.Id));
            Assert.NotNull(Stored(newDeactivated.Id));
        }

        [Fact]
        public void DeleteTakesArticlesAndTestsWithIt()
        {
            var user = Site.CreateUser(Site.Unique("mazany"), "heslo", 3);
            var article = new Article { Title = Site.Unique("Clanek"), Text = "Text", AddedDate = DateTime.Now, User = user };
            new ArticleDao().Create(article);
            var chapter = Site.CreateChapter();
            var question = Site.CreateQuestion(chapter, "Doplňovací", new string[0]);
            var test = Site.CreateTest(user, chapter, 2);
            var qot = new QuestionsOfTest { Number = 1, Test = test, Question = question };
            new QuestionsOfTestDao().Create(qot);
            var answer = new Answer { Text = "2", Type = 2, QuestionsOfTest = qot };
            new AnswerDao().Create(answer);

            var admin = Admin();
            // A plain GET on Delete removes nothing. The delete happens only when submitted from
            // the search page, and then the user's article, test, question-of-test row and answer
            // are gone with it.
            admin.Get("/Admin/User/Delete/" + user.Id);
            Assert.NotNull(Stored(user.Id));
            Assert.Contains("Účet byl úspěšně smazán", admin.Submit("/Admin/User/Search?phrase=" + user.Surname, "/Admin/User/Delete/" + user.Id));
            Assert.Equal("/Admin/User", admin.Url);
            Assert.Null(Stored(user.Id));
            Assert.Null(new ArticleDao().GetById(article.Id));
            Assert.Null(new TestDao().GetById(test.Id));
            Assert.Null(new QuestionsOfTestDao().GetById(qot.Id));
            Assert.Null(new AnswerDao().GetById(answer.Id));
        }

        [Fact]
        public void UsersSortByScore()
        {
            var better = Site.CreateUser(Site.Unique("lepsi"), "heslo", 3);
            var worse = Site.CreateUser(Site.Unique("horsi"), "heslo", 3);
            // Each user gets graded tests with no chapter: 50 for the better user, and 60 and 62
            // for the worse, whose stored Score is their average of 61.
            foreach (var graded in new[] { Tuple.Create(better, 50f), Tuple.Create(worse, 60f), Tuple.Create(worse, 62f) })
                Site.CreateTest(graded.Item1, null, graded.Item2);
            Assert.Equal(61f, Stored(worse.Id).Score);

            var admin = Admin();
            var page = admin.Get("/Admin/User?order=downScore");
            // InRange checks both that the worse user is listed and that it comes before the
            // better one under descending score.
            Assert.InRange(page.IndexOf(worse.Login), 0, page.IndexOf(better.Login));
            // Both users are deleted afterwards through the same search-page submission the delete
            // test uses.
            admin.Submit("/Admin/User/Search?phrase=" + better.Surname, "/Admin/User/Delete/" + better.Id);
            admin.Submit("/Admin/User/Search?phrase=" + worse.Surname, "/Admin/User/Delete/" + worse.Id);
        }

        [Fact]
        public void TeacherManagesStudentsOnly()
        {
            var teacher = Site.CreateUser(Site.Unique("ucitel"), "heslo", 2);
            var student = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            var other = Site.CreateUser(Site.Unique("kolega"), "heslo", 2);
            var stale = Aged(State.Registered, 31);
            var site = Site.SignIn(teacher.Login, "heslo");

            // The teacher's list shows students but not other teachers, and visiting it also
            // removes the stale registered account, as the admin listing does.
            var page = site.Get("/Teacher/User?order=upDate");
            Assert.Equal("/Teacher/User?order=upDate", site.Url);
            Assert.Contains(student.Login, page);
            Assert.DoesNotContain(other.Login, page);
            Assert.Null(Stored(stale.Id));
            Assert.Contains(student.Login, site.Get("/Teacher/User/Search?phrase=" + student.Surname));
            Assert.DoesNotContain(other.Login, site.Get("/Teacher/User/Search?phrase=" + other.Surname));
            Assert.Contains(student.Login, site.Get("/Teacher/User/Detail/" + student.Id));

            // A teacher's edit changes the name but leaves the role as student.
            page = PostForm(site, site.Get("/Teacher/User/Edit/" + student.Id), "/Teacher/User/Update", "Name", "Karel", "Gender", "Muž");
            Assert.Contains("Karel", page);
            Assert.Equal("Karel", Stored(student.Id).Name);
            Assert.Equal("student", Stored(student.Id).Role.Identificator);

            // Deactivation sets state 2, and activation restores Active.
            site.Post("/Teacher/User/DeactivateAcount", "userId", student.Id.ToString());
            Assert.Equal(2, Stored(student.Id).State);
            site.Post("/Teacher/User/ActivateAcount", "userId", student.Id.ToString());
            Assert.Equal(State.Active, Stored(student.Id).State);

            // As for the admin, a plain GET deletes nothing and the delete needs the submission
            // from the search page.
            site.Get("/Teacher/User/Delete/" + student.Id);
            Assert.NotNull(Stored(student.Id));
            Assert.Contains("Účet byl úspěšně smazán", site.Submit("/Teacher/User/Search?phrase=" + student.Surname, "/Teacher/User/Delete/" + student.Id));
            Assert.Equal("/Teacher/User", site.Url);
            Assert.Null(Stored(student.Id));
        }

        [Fact]
        public void StudentEditsOwnAccountButNotToATakenLogin()
        {
            var student = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            var other = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            var site = Site.SignIn(student.Login, "heslo");
            // The student's own detail page offers self-deactivation.
            Assert.Contains("/Student/User/DeactivateAcount", site.Get("/Student/User/Detail"));

            var page = PostForm(site, site.Get("/Student/User/Edit"), "/Student/User/Update", "Login", other.Login, "Gender", "Muž");
            Assert.Contains("Uživatelské jméno " + other.Login + " již je v databázi", page);

            page = PostForm(site, site.Get("/Student/User/Edit"), "/Student/User/Update", "Surname", "Novák", "Gender", "Muž");
            Assert.Contains("Váš účet byl úspěšně upraven", page);
            var edited = Stored(student.Id);
            Assert.Equal("Novák", edited.Surname);
            Assert.Equal(student.Login, edited.Login);
            Assert.Equal("student", edited.Role.Identificator);
            Assert.Equal(State.Active, edited.State);
            Assert.True(PasswordHash.ValidatePassword("heslo", edited.Password));

            // Posting another user's Id with the form still edits only the signed-in student. The
            // other account keeps the surname it was created with, which the test expects to equal
            // its login.
            PostForm(site, site.Get("/Student/User/Edit"), "/Student/User/Update", "Id", other.Id.ToString(), "Surname", "Dvořák", "Gender", "Muž");
            Assert.Equal(other.Login, Stored(other.Id).Surname);
            Assert.Equal("Dvořák", Stored(student.Id).Surname);
        }

        [Fact]
        public void StudentChangesPasswordAndSignsInWithTheNewOne()
        {
            var student = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            var site = Site.SignIn(student.Login, "heslo");

            // Each call reloads the password form and posts it with the given current password,
            // the new password nove and the given confirmation.
            Func<string, string, string> change = (current, confirm) => PostForm(site, site.Get("/Student/User/EditPassword"),
                "/Student/User/UpdatePassword", "CurrentPassword", current, "Password", "nove", "ConfirmPassword", confirm);

            // A wrong current password and a mismatched confirmation both leave the old hash in
            // place.
            Assert.Contains("Heslo nesouhlasí", change("spatne", "nove"));
            Assert.Contains("Heslo se neshoduje!", change("heslo", "jine"));
            Assert.True(PasswordHash.ValidatePassword("heslo", Stored(student.Id).Password));
            Assert.Contains("Heslo bylo úspěšně změněno", change("heslo", "nove"));
            Assert.Equal("/Student/Home", Site.SignIn(student.Login, "nove").Url);
        }

        [Fact]
        public void StudentDeactivatingOwnAccountIsSignedOutAtOnce()
        {
            var student = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            var site = Site.SignIn(student.Login, "heslo");

            // A GET leaves the account active. The submission from the detail page deactivates it
            // and signs the student out at once, later requests are redirected to sign-in, and
            // signing in again is refused.
            site.Get("/Student/User/DeactivateAcount");
            Assert.Equal(State.Active, Stored(student.Id).State);
            site.Submit("/Student/User/Detail", "/Student/User/DeactivateAcount");
            Assert.StartsWith("/?ReturnUrl=", site.Url);
            Assert.Equal(2, Stored(student.Id).State);
            site.Get("/Student/User/Detail");
            Assert.StartsWith("/?ReturnUrl=", site.Url);
            Assert.Contains("Váš účet byl deaktivován", new Site().Post("/Home/Login", "login", student.Login, "password", "heslo"));
        }
    }
}
