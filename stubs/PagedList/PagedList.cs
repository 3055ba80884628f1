// Stand-in for the PagedList package (not served here): IPagedList<T> and ToPagedList(pageNumber, pageSize),
// with the page facts that the manager pages show.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PagedList
{
    public interface IPagedList<out T> : IEnumerable<T>
    {
        int PageNumber { get; }
        int PageCount { get; }
        bool HasPreviousPage { get; }
        bool HasNextPage { get; }
    }

    public class StaticPagedList<T> : List<T>, IPagedList<T>
    {
        public StaticPagedList(IEnumerable<T> source, int pageNumber, int pageSize)
        {
            var all = source as ICollection<T> ?? source.ToList();
            PageNumber = pageNumber;
            PageCount = Math.Max(1, (all.Count + pageSize - 1) / pageSize);
            AddRange(all.Skip((pageNumber - 1) * pageSize).Take(pageSize));
        }

        public int PageNumber { get; }
        public int PageCount { get; }
        public bool HasPreviousPage => PageNumber > 1;
        public bool HasNextPage => PageNumber < PageCount;
    }

    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageNumber, int pageSize)
            => new StaticPagedList<T>(source, pageNumber, pageSize);
    }
}
