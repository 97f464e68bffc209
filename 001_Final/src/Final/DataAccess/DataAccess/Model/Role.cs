/*
 * Role entity with a required Identificator and an optional description; User.Role refers to it.
 */
using System.ComponentModel.DataAnnotations;
using DataAccess.Interface;

namespace DataAccess.Model
{
    public class Role : IEntity
    {
        public virtual int Id { get; set; }

        [Required(ErrorMessage = "Zadejte identifikátor Role!")]
        public virtual string Identificator { get; set; }

        public virtual string RoleDescription { get; set; }
    }
}
