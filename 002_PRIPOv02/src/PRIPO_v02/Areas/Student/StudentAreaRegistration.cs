/*
 * Registers the Student area with one route, Student/{controller}/{action}/{id}, where the action
 * defaults to Index and the id is optional; no default controller is given.
 */
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Student
{
    public class StudentAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Student";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Student_default",
                "Student/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
