/*
 * Static helpers for evaluating tests. RemoveDiacritics normalizes answer text, and Compare uses
 * it to check the given answers against the right ones by question type. GetGrade turns a score
 * fraction into a grade, and ClearTests deletes ungraded tests with their test questions and
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Class
{
    public class TestHelper
    {
        public static string RemoveDiacritics(string text)
        {
            // Splits letters into a base letter plus combining marks (FormD), drops the nonspacing
            // marks, recombines the rest, then removes spaces: "á b" becomes "ab". A null text
            // throws NullReferenceException.
            return String.Concat(text.Normalize(NormalizationForm.FormD).Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)).Normalize(NormalizationForm.FormC).Replace(" ", String.Empty);
        }

        /// <summary>
        /// Two empty lists match. For any type except "Doplňovací", the lists must also have the
        /// same length. "Zaškrtávací" adds up, for each right answer, how many given answers equal
        /// it after RemoveDiacritics (case-sensitive), and passes when the sum equals the number of
        /// right answers: right {á, b} and given {a, b} give 1+1 = 2, so true. "Doplňovací" passes
        /// when any given answer equals any right answer, ignoring diacritics, spaces and case,
        /// whatever the counts. Any other type returns false.
        /// </summary>
        public static bool Compare(IList<Answer> rightAnswers, IList<Answer> answers, string type)
        {
            if (rightAnswers.Count == 0 && answers.Count == 0)
                return true;
            if (rightAnswers.Count != answers.Count && type != "Doplňovací")
                return false;

            switch (type)
            {
                case "Zaškrtávací":
                    int correct = 0;
                    correct += rightAnswers.Sum(rightAnswer => answers.Count(answer => RemoveDiacritics(answer.Text).Equals(RemoveDiacritics(rightAnswer.Text))));
                    return rightAnswers.Count == correct;
                case "Doplňovací":
                    return rightAnswers.SelectMany(rightAnswer => answers, (rightAnswer, answer) => new { rightAnswer, answer }).Where(a => string.Equals(RemoveDiacritics(a.answer.Text), RemoveDiacritics(a.rightAnswer.Text), StringComparison.CurrentCultureIgnoreCase)).Count() > 0;
            }
            return false;
        }

        /// <summary>
        /// A null id selects every test; otherwise only that user's tests are selected. Only tests
        /// with Grade 0 are deleted, each one after its type-2 answers and its QuestionsOfTest
        /// rows.
        /// </summary>
        public static void ClearTests(int? id)
        {
            TestDao testDao = new TestDao();
            IList<Test> tests = id.HasValue ? testDao.GetByUser(new UserDao().GetById(id.Value)) : testDao.GetAll();
            foreach (Test test in tests)
            {
                if (test.Grade == 0)
                {
                    AnswerDao answerDao = new AnswerDao();
                    QuestionsOfTestDao questionsOfTestDao = new QuestionsOfTestDao();
                    IList<QuestionsOfTest> questionsOfTests = questionsOfTestDao.GetByTest(test);
                    if (questionsOfTests.Count != 0)
                    {
                        foreach (QuestionsOfTest questionsOfTest in questionsOfTests)
                        {
                            IList<Answer> answers = answerDao.GetByQuestionsOfTestsAndType(questionsOfTest, 2);
                            foreach (Answer answer in answers)
                            {
                                answerDao.Delete(answer);
                            }
                            questionsOfTestDao.Delete(questionsOfTest);
                        }
                        testDao.Delete(test);
                    }
                    else
                    {
                        testDao.Delete(test);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a score fraction to a grade. 0.9 and above gives 1, and each lower 0.1 band down to
        /// 0.5 gives 1.5, 2, 2.5 and 3. Anything lower, including NaN, gives 4. For example, 0.75
        /// falls in [0.7, 0.8) and gives 2.
        /// </summary>
        public static float GetGrade(float result)
        {
            if (result >= 0.9f)
                return 1f;
            if (result >= 0.8 && result < 0.9)
                return 1.5f;
            if (result >= 0.7f && result < 0.8)
                return 2f;
            if (result >= 0.6 && result < 0.7)
                return 2.5f;
            if (result >= 0.5 && result < 0.6)
                return 3f;
            return 4f;
        }
    }

}
