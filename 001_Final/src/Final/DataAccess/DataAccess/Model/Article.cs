/*
 * Article entity with validation messages in Czech. Title, Text and AddedDate are required, and
 * the properties are virtual so NHibernate can proxy the entity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using DataAccess.Interface;

namespace DataAccess.Model
{
    public class Article : IEntity
    {
        public virtual int Id { get; set; }

        [Required(ErrorMessage = "Titulek článku je vyžadován!")]
        public virtual string Title { get; set; }

        /// <summary>
        /// AllowHtml lets MVC bind HTML markup into Text instead of rejecting the request.
        /// </summary>
        [Required(ErrorMessage = "Text článku je vyžadován!")]
        [AllowHtml]
        public virtual string Text { get; set; }

        [Required(ErrorMessage = "Datum přidání článku je vyžadován!")]
        public virtual DateTime AddedDate { get; set; }

        public virtual User User { get; set; }
    }
}
