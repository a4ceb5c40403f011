/*
 * Combines child entry filters into groups: AllPermitGroup accepts a series through Matches only
 * when every child does, AnyPermitGroup when at least one does. SelectFrom returns the whole cell
 * collection unless MatchesAll holds; otherwise it builds an ItemSet from each child whose
 * MatchesAll is true and merges them.
 */
namespace Routing
{
	using System.Linq;

	internal class AllPermitGroup : EntryFilter
	{
		private readonly EntryFilter[] children;

		internal AllPermitGroup( EntryFilter[] arrs )
		{
			this.children = arrs;
		}

		public override bool MatchesAll
		{
			get
			{
				// True as soon as any one child reports MatchesAll, so with no children it is
				// false.
				return this.children.Any( filter => filter.MatchesAll );
			}
		}

		public override System.Collections.Generic.IEnumerable<IDataSeries> SelectFrom( CellCollection cells )
		{
			if ( !MatchesAll )
				return cells;

			return ItemSet.CommonItems(
				(
					from filter in children 
					where filter.MatchesAll
					select new ItemSet( filter.SelectFrom( cells ) )
				).ToArray()
			);
		}

		public override bool Matches( IDataSeries series )
		{
			// With no children this is true.
			return this.children.All( filter => filter.Matches( series ) );
		}
	}

	internal class AnyPermitGroup : EntryFilter
	{
		internal EntryFilter[] children;

		internal AnyPermitGroup( EntryFilter[] arrs )
		{
			this.children = arrs;
		}

		public override bool MatchesAll
		{
			get
			{
				// Needs every child to report MatchesAll, so an empty array makes this true.
				return this.children.All( filter => filter.MatchesAll );
			}
		}

		public override System.Collections.Generic.IEnumerable<IDataSeries> SelectFrom( CellCollection cells )
		{
			if ( !MatchesAll )
				return cells;

			// Only the children that report MatchesAll take part; when all do, that is every
			// child.
			return ItemSet.Union(
				(
					from filter in children 
					where filter.MatchesAll
					select new ItemSet( filter.SelectFrom( cells ) )
				).ToArray()
			);
		}

		public override bool Matches( IDataSeries series )
		{
			return this.children.Any( filter => filter.Matches( series ) );
		}
	}
}
