/*
 * One page of results in Result, together with the page number, page size and total item count.
 */
namespace Velnobex.Clases
{
    public class PaginationClass<T>
    {
        public T Result { get; set; }
        public int Page { get; set; }
        public int TotalItemCount { get; set; }
        public int PageSize { get; set; }
    }
}
