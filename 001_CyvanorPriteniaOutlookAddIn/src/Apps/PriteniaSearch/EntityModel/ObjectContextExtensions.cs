/*
 * Adds a FullTextSearch extension to any IQueryable that keeps the rows whose BinContent property
 * contains the search text. The two-argument overload passes straight to the three-argument one in
 * keyword mode. That overload builds an expression tree by hand, joining one Contains call per
 * keyword with Or. It then wraps the tree in Queryable.Where, so the query's provider translates
 * the filter instead of running it in memory.
 */
using System;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data.Objects.DataClasses;

namespace Cyvanor.Pritenia.Outlook.AddIn.Apps.PriteniaSearch.EntityModel
{
    public static class ObjectContextExtensions
    {
            /// <summary>
            /// Full text search
            /// </summary>
            public static IQueryable<T> FullTextSearch<T>(this IQueryable<T> queryable, string searchKey)
            {
                // Keyword mode: the key is split on spaces, so a row matches if any one of the
                // words appears.
                return queryable.FullTextSearch(searchKey, false);
            }

            public static IQueryable<T> FullTextSearch<T>(this IQueryable<T> queryable,
                    string searchKey, bool exactMatch)
            {
                    // This is the lambda parameter; the same instance must be used in the body and
                    // in the lambda declaration, or the lambda would not bind.
                    var parameterExpression = Expression.Parameter(typeof(T), "c");
                    var contains = typeof(string).GetMethod("Contains", new[] { typeof(string) });
                    // The property is found by name through reflection; for a T with no public
                    // BinContent, GetProperty returns null and Expression.Property then throws.
                    var property = typeof(T).GetProperty("BinContent");
                    // For a key that is empty or all spaces in keyword mode, no keyword is left,
                    // this stays null, and building the lambda fails.
                    Expression binaryExpression = null;

                    // In keyword mode "lease contract" gives two keywords. Double spaces give no
                    // empty keywords, because Split drops empty entries.
                    var searchKeywords = exactMatch ?
                                        new[] { searchKey } :
                                        searchKey.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // The one c.BinContent access node is shared by every Contains call.
                    Expression member = Expression.Property(parameterExpression, property);
                    foreach (var keyword in searchKeywords)
                    {
                            var constant = Expression.Constant(keyword);
                            var methodCall = Expression.Call(member, contains, constant);
                            if (binaryExpression == null)
                            {
                                    binaryExpression = methodCall;
                            }
                            else
                            {
                                    // For "lease contract" this gives
                                    // c.BinContent.Contains("lease") Or
                                    // c.BinContent.Contains("contract").
                                    binaryExpression = Expression.Or(binaryExpression, methodCall);
                            }
                    }
                    // Calls Queryable.Where on the existing expression, so any filters already on
                    // the query stay in place and this one is added to them.
                    var whereCallExpression = Expression.Call(
                            typeof(Queryable),
                            "Where",
                            new Type[] { queryable.ElementType },
                            queryable.Expression,
                            Expression.Lambda<Func<T, bool>>(binaryExpression, new[] { parameterExpression }));

                    // Only builds a new query; nothing runs until it is enumerated.
                    return queryable.Provider.CreateQuery<T>(whereCallExpression);
            }
    }
}
