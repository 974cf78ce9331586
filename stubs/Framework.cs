// Stand-in for the maker's framework (GALREVAN.Framework.*), which can't be had here: only the
// members the business layer uses. Predicates are joined by LinqKit.Core and sort strings are
// applied by System.Linq.Dynamic.Core, so EF Core still translates every query to SQL.
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.Common
{
    /// <summary>One page of a listing, with the total count of the whole listing.</summary>
    public class Pagination<T>
    {
        public List<T> Content { get; set; }
        public int TotalRecords { get; set; }
        public int Page { get; set; }
        public int Size { get; set; }
    }

    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> False<T>() => x => false;
    }
}

namespace GALREVAN.Framework.Common.Extensions
{
    public static class PredicateExtensions
    {
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
            => LinqKit.PredicateBuilder.Or(left, right);
    }
}

namespace GALREVAN.Framework.DB.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Counts the query, orders it by sort when given ("Name" or "+Name" ascending, "-Name"
        /// descending), then returns page number page (from 1) of pageSize items.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int page, int pageSize, string sort)
        {
            if (!string.IsNullOrWhiteSpace(sort))
            {
                query = sort.StartsWith('-') ? query.OrderBy(sort[1..] + " descending") : query.OrderBy(sort.TrimStart('+'));
            }
            return new Pagination<T>
            {
                TotalRecords = await query.CountAsync(),
                Content = await query.Skip((page - 1) * pageSize).Take(pageSize).ToListAsync(),
                Page = page,
                Size = pageSize
            };
        }
    }
}

namespace GALREVAN.Framework.Entities
{
    /// <summary>An object of another service that a QR code is related to.</summary>
    public class RelatedObj
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
    }
}

namespace GALREVAN.Framework.Business
{
    /// <summary>The user a request acts for.</summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}
