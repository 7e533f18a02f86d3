// Stand-in of the InsERT nexo API for tests and tries: the in-memory company database shared by
// all entity types, and the queryable views its managers hand out. Not the real nexo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace InsERT.Moria.API
{
    /// <summary>
    /// One company database held in memory: a table (list) per entity type.
    /// </summary>
    public class Baza
    {
        private readonly Dictionary<Type, IList> tabele = new Dictionary<Type, IList>();

        internal InsERT.Moria.Asortymenty.RodzajeAsortymentuDaneDomyslne Rodzaje = new InsERT.Moria.Asortymenty.RodzajeAsortymentuDaneDomyslne();
        internal InsERT.Moria.ModelDanych.Waluta Waluta = new InsERT.Moria.ModelDanych.Waluta { Precyzja = 2 };

        internal List<T> Tabela<T>() where T : InsERT.Mox.Core.Encja
        {
            return (List<T>)Tabela(typeof(T));
        }

        internal IList Tabela(Type typ)
        {
            if (!tabele.TryGetValue(typ, out IList tabela))
            {
                tabela = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typ));
                tabele[typ] = tabela;
            }
            return tabela;
        }

        /// <summary>A new, unsaved row bound to this database (Id 0).</summary>
        internal T Nowy<T>() where T : InsERT.Mox.Core.Encja, new()
        {
            T encja = new T { Baza = this };
            encja.PoUtworzeniu();
            return encja;
        }

        /// <summary>Stores a row under the next free Id of its table.</summary>
        internal T Dodaj<T>(T encja) where T : InsERT.Mox.Core.Encja
        {
            IList tabela = Tabela(encja.GetType());
            encja.Baza = this;
            encja.Id = tabela.Cast<InsERT.Mox.Core.Encja>().Select(e => e.Id).DefaultIfEmpty(0).Max() + 1;
            tabela.Add(encja);
            return encja;
        }
    }

    /// <summary>
    /// Rows as a database would answer a query: a null met in a navigation chain does not match
    /// instead of throwing, and string equality ignores case as a typical collation does.
    /// </summary>
    internal class Zapytanie<T> : IOrderedQueryable<T>, IQueryProvider
    {
        private readonly IQueryProvider zrodlo;

        public Zapytanie(IEnumerable<T> wiersze) : this(wiersze.AsQueryable().Provider, wiersze.AsQueryable().Expression) { }

        private Zapytanie(IQueryProvider zrodlo, Expression wyrazenie)
        {
            this.zrodlo = zrodlo;
            Expression = wyrazenie;
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => this;

        public IEnumerator<T> GetEnumerator() => zrodlo.CreateQuery<T>(new JakBaza().Visit(Expression)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IQueryable<TE> CreateQuery<TE>(Expression wyrazenie) => new Zapytanie<TE>(zrodlo, wyrazenie);
        public IQueryable CreateQuery(Expression wyrazenie) => throw new NotSupportedException();
        public TR Execute<TR>(Expression wyrazenie) => zrodlo.Execute<TR>(new JakBaza().Visit(wyrazenie));
        public object Execute(Expression wyrazenie) => throw new NotSupportedException();
    }

    /// <summary>Rewrites a query so that it runs in memory the way SQL would.</summary>
    internal class JakBaza : ExpressionVisitor
    {
        protected override Expression VisitMember(MemberExpression node)
        {
            Expression obiekt = Visit(node.Expression);
            return ChronNull(obiekt, node.Update(obiekt), node.Type);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            Expression obiekt = Visit(node.Object);
            return ChronNull(obiekt, node.Update(obiekt, Visit(node.Arguments)), node.Type);
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            if (node.Left.Type == typeof(string) && node.Right.Type == typeof(string)
                && (node.NodeType == ExpressionType.Equal || node.NodeType == ExpressionType.NotEqual))
            {
                Expression rowne = Expression.Call(typeof(string).GetMethod(nameof(string.Equals), new[] { typeof(string), typeof(string), typeof(StringComparison) }),
                    Visit(node.Left), Visit(node.Right), Expression.Constant(StringComparison.OrdinalIgnoreCase));
                return node.NodeType == ExpressionType.Equal ? rowne : Expression.Not(rowne);
            }
            return base.VisitBinary(node);
        }

        private static Expression ChronNull(Expression obiekt, Expression wynik, Type typ)
        {
            if (obiekt == null || obiekt.Type.IsValueType || obiekt is ConstantExpression)
            {
                return wynik;
            }
            return Expression.Condition(Expression.Equal(obiekt, Expression.Constant(null, obiekt.Type)), Expression.Default(typ), wynik);
        }
    }
}
