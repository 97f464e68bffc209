/*
 * Registers the Teacher area so its controllers answer under URLs that begin with Teacher/.
 */
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Teacher
{
    public class TeacherAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Teacher";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // The action defaults to Index and id is optional, so Teacher/Chapter lists chapters
            // and Teacher/Chapter/Detail/5 passes id 5.
            context.MapRoute(
                "Teacher_default",
                "Teacher/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
