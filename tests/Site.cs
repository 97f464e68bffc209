using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A browser of the running site (scripts/start.sh): keeps the cookies, follows redirects
    /// and gives back the page with its HTML entities decoded.
    /// </summary>
    public class Site
    {
        public const string Root = "http://127.0.0.1:8080";

        private readonly HttpClient _client;

        public string Url { get; private set; }

        public int Status { get; private set; }

        public Site()
        {
            // Each Site has its own cookie jar, so each instance is a separate signed-in session.
            // The handler follows redirects by default, so every call returns the last page
            // reached.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(Root)
            };
        }

        public static Site SignIn(string login, string password)
        {
            var site = new Site();
            site.Post("/Home/Login", "login", login, "password", password);
            return site;
        }

        public string Get(string url)
        {
            return Read(_client.GetAsync(url).Result);
        }

        public string Ajax(string url)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // ASP.NET MVC checks this header to treat a request as AJAX.
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return Read(_client.SendAsync(request).Result);
        }

        /// <summary>Posts the pairs name, value, name, value ...</summary>
        public string Post(string url, params string[] pairs)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // Pairs must come in an even count, or pairs[i + 1] throws. A list rather than a
            // dictionary lets one name repeat, as multi-value answers need.
            for (var i = 0; i < pairs.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return Read(_client.PostAsync(url, new FormUrlEncodedContent(fields)).Result);
        }

        /// <summary>Posts the form of the page that goes to the action, with its anti-forgery token</summary>
        public string Submit(string page, string action)
        {
            var html = Get(page);
            Assert.Contains("action=\"" + action + "\"", html);
            // The pattern needs the attributes in the order name, type, value.
            var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return Post(action, "__RequestVerificationToken", token);
        }

        /// <summary>Posts a multipart form with one file under the name "presentation"</summary>
        public string PostFile(string url, byte[] file, string fileName, string contentType, params string[] pairs)
        {
            var content = new MultipartFormDataContent();
            for (var i = 0; i < pairs.Length; i += 2)
                content.Add(new StringContent(pairs[i + 1]), pairs[i]);
            // A null file posts only the text fields.
            if (file != null)
            {
                var part = new ByteArrayContent(file);
                part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                content.Add(part, "presentation", fileName);
            }
            return Read(_client.PostAsync(url, content).Result);
        }

        public byte[] Download(string url)
        {
            // Raw bytes with no entity decoding, and Url is left as it was.
            var response = _client.GetAsync(url).Result;
            Status = (int)response.StatusCode;
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        private string Read(HttpResponseMessage response)
        {
            Status = (int)response.StatusCode;
            // After redirects this is the last request, so tests can assert where they landed.
            Url = response.RequestMessage.RequestUri.PathAndQuery;
            // Decoded so assertions can use plain Czech letters and quotes.
            return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
        }

        public static string Unique(string name)
        {
            // Adds eight hex characters from a new Guid, e.g. "zak3f2a9c01", so names from
            // different tests and runs do not clash.
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Stores an account straight through UserDao: role 1 admin, 2 teacher, 3 student</summary>
        public static User CreateUser(string login, string password, int roleId, int state = State.Active)
        {
            // Surname copies the login, so a search by surname finds this user; the email is built
            // from the login and is just as unique.
            var user = new User
            {
                Login = login,
                Password = PasswordHash.CreateHash(password),
                Name = "Jan",
                Surname = login,
                Gender = "Muž",
                Email = login + "@example.com",
                RegistrationDate = DateTime.Now,
                State = state,
                Role = new RoleDao().GetById(roleId)
            };
            new UserDao().Create(user);
            return user;
        }

        /// <summary>Stores a chapter with no presentation straight through ChapterDao</summary>
        public static Chapter CreateChapter(int numberOfQuestions = 1)
        {
            var chapter = new Chapter
            {
                Name = Unique("Kapitola"),
                Keywords = Unique("klic"),
                Description = "Popis",
                ChapterContent = "<p>Obsah kapitoly</p>",
                Presentation = "Prezentace nebyla přiložena",
                NumberOfQuestions = numberOfQuestions
            };
            new ChapterDao().Create(chapter);
            return chapter;
        }

        /// <summary>Stores a question with the options A-D (or none) and its right answers (Answer Type 1)</summary>
        public static Question CreateQuestion(Chapter chapter, string type, string[] options, params string[] right)
        {
            var question = new Question { Task = Unique("Otázka"), Type = type, Chapter = chapter };
            // A-D are set only for exactly four options; fill-in questions pass an empty array.
            if (options.Length == 4)
            {
                question.A = options[0]; question.B = options[1]; question.C = options[2]; question.D = options[3];
            }
            new QuestionDao().Create(question);
            foreach (var text in right)
                new AnswerDao().Create(new Answer { Text = text, Type = 1, Question = question });
            return question;
        }

        /// <summary>Stores a test straight through TestDao</summary>
        public static Test CreateTest(User user, Chapter chapter, float grade, DateTime? date = null)
        {
            var test = new Test { User = user, Chapter = chapter, Grade = grade, ExecutionDate = date ?? DateTime.Now };
            new TestDao().Create(test);
            return test;
        }
    }
}
