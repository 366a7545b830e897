/*
 * Defines an order fixture behind an IOrder interface and uses it to test the cache items, the
 * expression-rewriting and expression-building helpers, runtime projection types, runtime ordering
 * and the tree node. The three Orders are shared with ExpressionModelTests, so the expected ids in
 * both files follow from their names, amounts and line quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ProjectBase.Data.CacheExtension;
using ProjectBase.Data.Extension;
using Xunit;

namespace Tests.ProjectBase
{
    public interface IOrder { int Total { get; } IEnumerable<Line> Lines { get; } }

    public class Line { public int Qty { get; set; } }

    public class Order : IOrder
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        /// <summary>
        /// Total always returns -1, so any order that passes the mapped Total &gt; 5 filter proves
        /// that the mapping read Amount instead.
        /// </summary>
        public int Total { get { return -1; } }
        public List<Line> Items { get; set; }
        public IEnumerable<Line> Lines { get { return Items; } }
    }

    public class CacheTests
    {
        /// <summary>
        /// An empty subclass gives the test an instance to call Remove and Get on.
        /// </summary>
        private class Helper : CacheHelperBase { }

        [Fact]
        public void CacheItem_LoadsOnceRefreshReloadsAndReadersDoNotBlock()
        {
            var loads = 0;
            // The key is made unique on each run so no other test shares its cache entry. The
            // loader returns {10} on its first call, {20} on its second and throws on its third.
            var item = new CacheItem<int>
            {
                Key = "tests.cache." + Guid.NewGuid(),
                LoadCacheDelegate = p => { if (++loads == 3) throw new InvalidOperationException(); return new SynchronizedCollection<int> { loads * 10 }; }
            };
            var list = new CacheItemList<int> { item };
            // Reads on a thread of its own, so a read that blocks fails the test instead of hanging it.
            Func<ICacheItem<int>, IEnumerable<int>> read = c =>
            {
                IEnumerable<int> result = null;
                var reader = new System.Threading.Thread(() => result = c.GetFromCache()) { IsBackground = true };
                reader.Start();
                Assert.True(reader.Join(2000));
                return result;
            };

            list.LoadCache();
            Assert.Equal(new[] { 10 }, item.GetFromCache());
            Assert.Equal(1, loads);

            item.Refresh();
            Assert.Equal(new[] { 20 }, item.GetFromCache());
            // A fresh item that carries only the key and no loader still reads 20, so the value is
            // held in a cache shared by key, not in the item object.
            Assert.Equal(new[] { 20 }, read(new CacheItem<int> { Key = item.Key }));
            Assert.Same(item, list.Get<int>(item.Key));
            // The third load throws, and Refresh lets the exception through.
            Assert.Throws<InvalidOperationException>(() => item.Refresh());
            // After the failed refresh, a read still returns the last good value, 20, and it
            // returns within the reader's two seconds.
            Assert.Equal(new[] { 20 }, read(item));

            new Helper().Remove(item.Key);
            // Once removed, the entry, which was stored as a SynchronizedCollection<int>, is gone
            // and Get throws.
            Assert.Throws<CacheEntryNotFoundException>(() => new Helper().Get<SynchronizedCollection<int>>(item.Key));
        }
    }

    public class LinqHelperTests
    {
        /// <summary>
        /// Amounts 10, 3 and 7, names b, a and a, and line quantities 1, 5 and none drive every
        /// expected id below.
        /// </summary>
        internal static readonly List<Order> Orders = new List<Order>
        {
            new Order { Id = 1, Name = "b", Amount = 10, Items = new List<Line> { new Line { Qty = 1 } } },
            new Order { Id = 2, Name = "a", Amount = 3, Items = new List<Line> { new Line { Qty = 5 } } },
            new Order { Id = 3, Name = "a", Amount = 7, Items = new List<Line>() },
        };

        [Fact]
        public void ReplaceProperty_MapsAnInterfaceLambdaOntoTheClass()
        {
            Expression<Func<IOrder, bool>> filter = o => o.Total > 5 && o.Lines.Any(l => l.Qty > 0);
            // Maps Total to Amount and Lines to Items and rebinds the lambda to a new Order
            // parameter. Amount > 5 leaves ids 1 and 3, and order 3 has no lines, so only 1
            // remains.
            var mapped = (Expression<Func<Order, bool>>)EntityFrameworkHelper.ReplaceProperty(filter,
                new Dictionary<string, string> { { "Total", "Amount" }, { "Lines", "Items" } },
                Expression.Parameter(typeof(Order), "j"), new Dictionary<Type, Type> { { typeof(IOrder), typeof(Order) } });

            Assert.Equal(new[] { 1 }, Orders.Where(mapped.Compile()).Select(o => o.Id));

            Expression<Func<IOrder, bool>> withLines = o => o.Lines.Any();
            mapped = (Expression<Func<Order, bool>>)EntityFrameworkHelper.ReplaceProperty(withLines,
                new Dictionary<string, string> { { "Lines", "Items" } },
                Expression.Parameter(typeof(Order), "j"), new Dictionary<Type, Type> { { typeof(IOrder), typeof(Order) } });
            // Any with no predicate keeps the orders that have at least one line: 1 and 2.
            Assert.Equal(new[] { 1, 2 }, Orders.Where(mapped.Compile()).Select(o => o.Id));
        }

        [Fact]
        public void ReflectionExtensions_BuildEnumerableCallsAndInsensitiveMatches()
        {
            var o = Expression.Parameter(typeof(Order), "o");
            Expression<Func<Line, bool>> big = l => l.Qty > 2;
            var any = Expression.Lambda<Func<Order, bool>>(Expression.Property(o, "Items").CallAny(big), o).Compile();
            var named = Expression.Lambda<Func<Order, bool>>(Expression.Property(o, "Name").EqualsInsensitive(Expression.Constant("A")), o).Compile();
            var first = Expression.Lambda<Func<Order, Line>>(ReflectionExtensions.CallElementAt(Expression.Property(o, "Items"), Expression.Constant(0)), o).Compile();
            var listed = Expression.Lambda<Func<Order, bool>>(Expression.Constant(new[] { 1, 3 }).Contains(Expression.Property(o, "Id")), o).Compile();

            // Only order 2 has a line with Qty above 2, and the case-blind match on "A" keeps both
            // orders named "a". Element 0 of order 2's lines has Qty 5, and the constant array {1,
            // 3} keeps ids 1 and 3.
            Assert.Equal(new[] { 2 }, Orders.Where(any).Select(x => x.Id));
            Assert.Equal(new[] { 2, 3 }, Orders.Where(named).Select(x => x.Id));
            Assert.Equal(5, first(Orders[1]).Qty);
            Assert.Equal(new[] { 1, 3 }, Orders.Where(listed).Select(x => x.Id));
            Assert.Equal(10, Orders[0].PublicGetProperty("Amount"));
            // A null prefix counts as a match, and an empty sequence never matches.
            Assert.True(LinqExtensions.StartsWithInsensitive("Order", null));
            Assert.False(LinqExtensions.FirstMatchPredicate(new string[0], s => true));
        }

        [Fact]
        public void SelectDynamic_ProjectsTheNamedFields()
        {
            var rows = Orders.AsQueryable().SelectDynamic(new[] { "Id", "Name" }).Cast<object>().ToList();

            var type = rows[0].GetType();
            // The runtime type carries public fields, not properties, named exactly as requested.
            Assert.Equal(new[] { "Id", "Name" }, type.GetFields().Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("1b,2a,3a", string.Join(",", rows.Select(r => "" + type.GetField("Id").GetValue(r) + type.GetField("Name").GetValue(r))));

            // Field types of one short name (Nullable`1) get types of their own.
            Assert.Equal(typeof(int?), LinqRuntimeTypeBuilder.GetDynamicType(new Dictionary<string, Type> { { "Id", typeof(int?) } }).GetField("Id").FieldType);
            Assert.Equal(typeof(long?), LinqRuntimeTypeBuilder.GetDynamicType(new Dictionary<string, Type> { { "Id", typeof(long?) } }).GetField("Id").FieldType);
        }

        [Fact]
        public void OrderbyBuilder_OrdersByRuntimeKeys()
        {
            Expression<Func<Order, string>> byName = x => x.Name;
            Expression<Func<Order, int>> byId = x => x.Id;
            // Each builder is typed by its key type, but both are used through the interface,
            // which names only Order.
            IOrderbyBuilder<Order> first = new OrderbyBuilder<Order, string>();
            IOrderbyBuilder<Order> then = new OrderbyBuilder<Order, int>();

            var q = first.AddOrderBy(Orders.AsQueryable(), byName, true);
            q = then.AddThenOrderBy((IOrderedQueryable<Order>)q, byId, false);

            // True sorts Name ascending and false sorts Id descending. The two "a" orders come
            // first as 3, 2, then "b" as 1.
            Assert.Equal(new[] { 3, 2, 1 }, q.Select(x => x.Id));
            // The int-keyed builder cannot take a string key selector, and the mismatch surfaces
            // as InvalidCastException.
            Assert.Throws<InvalidCastException>(() => then.AddOrderBy(Orders.AsQueryable(), byName, true));
        }

        [Fact]
        public void TreeNode_AddPathReusesTheCommonPrefix()
        {
            var root = new TreeNode<string>("root");
            root.AddPath(new[] { "A", "B" });
            root.AddPath(new[] { "A", "C", "D" });

            // Both paths start with "A", so AddPath reuses that node and hangs B and C under it,
            // with D under C.
            var a = Assert.Single(root.Children);
            Assert.Equal("A", a.Item);
            Assert.Equal(new[] { "B", "C" }, a.Children.Select(c => c.Item).OrderBy(s => s));
            Assert.Equal("D", a.Children.Single(c => c.Item == "C").Children.Single().Item);
            Assert.Same(root, a.Parent);
        }
    }
}
