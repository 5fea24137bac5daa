/*
 * Generic page of results extended by other DTOs, holding items, count, offset and limit.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class PaginatedResultDto<T>
    {
        public PaginatedResultDto(List<T> items, int limit, int offset)
        {
            Data = items;
            if (items != null)
            {
                // Count is the size of this page; for example, 20 items with limit 25 and offset
                // 50 gives Count 20. Null items leave Count at 0.
                Count = items.Count;
            }
            Offset = offset;
            Limit = limit;
        }

        public List<T> Data { get; set; }
        public int Count { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
    }
}
