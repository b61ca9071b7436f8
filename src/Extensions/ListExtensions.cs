/*
 * Fluent list helper that skips null values and returns the same list, so calls can be chained.
 */
using System.Collections.Generic;

namespace Pritatec.Setup.Core.Extensions
{
    public static class ListExtensions
    {
        public static List<T> AddIfNotNull<T>(this List<T> list, T value)
        {
            if (value == null) return list;
            list.Add(value);
            return list;
        }
    }
}
