/*
 * Plans data series updates by collecting catalogs, cell filters, exclusion filters, exemptions
 * and package sources through chainable Add calls, then combining them in PlanUpdates into an
 * UpdateReport. Cells are gathered from every catalog for each filter, narrowed by the exclusions
 * and reduced to one cell per name by the chooser. They are then split into permitted and
 * unlicensed sets, where a cell from an encrypted provider is permitted only if an exemption
 * matches it. For each cell, versions above the highest installed one are collected back to the
 * nearest base version and reported oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal class UpdatePlanner
	{
		public UpdatePlanner()
		{
			// By default, withdrawn or suppressed cells are dropped during planning unless the
			// rules in RemoveWithdrawnCells keep them.
			this.removeWithdrawn = true;
		}

		public UpdatePlanner(bool removeWithdrawn)
		{
			this.removeWithdrawn = removeWithdrawn;
		}

		public UpdatePlanner AddProduct(Catalog product)
		{
			if (product != null)
			{
				this.products.Add(product);
			}
			return this;
		}

		public MeasureCombiner ProviderCellChooser
		{
			get
			{
				return this.providerCellChooser;
			}
			set
			{
				this.providerCellChooser = value;
			}
		}

		public UpdatePlanner AddCellSource(Predicate<IDataSeries> predicate)
		{
			// Wraps the predicate in a PredicateFilter so it goes through the same path as any
			// other cell source.
			this.AddCellSource(new PredicateFilter(predicate));
			return this;
		}

		public UpdatePlanner AddCellSource(EntryFilter source)
		{
			if (source != null)
			{
				this.cellSources.Add(source);
			}
			return this;
		}

		public UpdatePlanner AddExclusionSource(EntryFilter source)
		{
			if (source != null)
			{
				this.exclusionSources.Add(source);
			}
			return this;
		}

		public UpdatePlanner AddExemption(IFilter exemption)
		{
			if (exemption != null)
			{
				this.exemptions.Add(exemption);
			}
			return this;
		}

		public UpdatePlanner AddRequirement(IPackageSource packageSource)
		{
			if (packageSource != null)
			{
				this.packageSources.Add(packageSource);
			}
			return this;
		}

		private IEnumerable<EntryFilter> CellSources
		{
			get
			{
				// With no cell source registered, a single EntryFilter.ForAll() filter is used
				// instead.
				if (this.cellSources.Count == 0)
				{
					return new List<EntryFilter>
					{
						EntryFilter.ForAll()
					};
				}
				return this.cellSources;
			}
		}

		private IEnumerable<EntryFilter> ExclusionSources
		{
			get
			{
				// With no exclusion registered, the loop still runs once over a filter whose
				// predicate returns false for every cell.
				if (this.exclusionSources.Count == 0)
				{
					return new List<EntryFilter>
					{
						new PredicateFilter(cell => false)
					};
				}
				return this.exclusionSources;
			}
		}

		public UpdateReport PlanUpdates()
		{
			UpdateReport result = new UpdateReport();
			ItemSet available = new ItemSet();
			ItemSet selected = new ItemSet();
			foreach (EntryFilter source in this.CellSources)
			{
				// available takes every cell the source yields, matching or not, and later feeds
				// permitted; selected takes only the cells the source also Matches.
				ItemSet fromSource = new ItemSet(this.products.SelectMany(product => source.SelectFrom(product.Cells)));
				available = ItemSet.Union(new ItemSet[]
				{
					available,
					fromSource
				});
				ItemSet matching = new ItemSet(fromSource.Where(new Func<IDataSeries, bool>(source.Matches)));
				selected = ItemSet.Union(new ItemSet[]
				{
					selected,
					matching
				});
			}
			// Exclusions run after all sources are unioned, so an excluded cell is removed even if
			// another source selected it.
			foreach (EntryFilter exclusion in this.ExclusionSources)
			{
				ItemSet excluded = new ItemSet(new ItemSet(this.products.SelectMany(product => exclusion.SelectFrom(product.Cells))).Where(new Func<IDataSeries, bool>(exclusion.Matches)));
				selected = selected.Except(excluded);
			}
			// Deduplication runs before installed is derived, so installed only holds chosen
			// cells.
			this.ResolveDuplicateCells(selected);
			ItemSet installed = new ItemSet(selected.Where(new Func<IDataSeries, bool>(this.IsInstalled)));
			ItemSet permitted = new ItemSet(available.Where(new Func<IDataSeries, bool>(this.IsPermitted)));
			if (this.removeWithdrawn)
			{
				// installed was computed before this removal, so a removed cell that is installed
				// still ends up in UpToDateCells.
				this.RemoveWithdrawnCells(selected, installed);
			}
			// toUpdate is selected ∩ permitted and unlicensed is selected minus permitted, so each
			// selected cell lands in exactly one of them.
			ItemSet toUpdate = ItemSet.CommonItems(new ItemSet[]
			{
				selected,
				permitted
			});
			ItemSet unlicensed = selected.Except(permitted);
			// Suppressed or withdrawn cells are dropped from the unlicensed set, so they appear in
			// neither MissingLicenses nor the unlicensed versions.
			this.RemoveSuppressedCells(unlicensed);
			List<IRateRecord> updatedVersions = new List<IRateRecord>();
			this.AddVersions(updatedVersions, toUpdate);
			result.UpdatedVersions = updatedVersions;
			ItemSet upToDate = new ItemSet(installed);
			// A cell counts as up to date when it is installed but received no newer version.
			upToDate.ExceptWith(from version in result.UpdatedVersions
			select version.Cell);
			result.UpToDateCells = upToDate;
			result.MissingLicenses = unlicensed.ToArray<IDataSeries>();
			List<IRateRecord> unlicensedVersions = new List<IRateRecord>();
			this.AddVersions(unlicensedVersions, unlicensed);
			result.UpdatedUnlicensedVersions = unlicensedVersions;
			result.CellsRequiringUpdate = from version in result.UpdatedVersions
			group version by version.Cell into cellVersions
			select new OrderedMeasure(cellVersions.Key, cellVersions);
			return result;
		}

		private void RemoveWithdrawnCells(ItemSet cells, ItemSet installed)
		{
			List<IDataSeries> toRemove = cells.Where(delegate(IDataSeries cell)
			{
				// A cell whose latest version is withdrawn survives only if it is installed or
				// permitted; any other cell is removed when it is suppressed.
				if (SeriesExtensions.IsLatestWithdrawn(cell))
				{
					return !(installed.Contains(cell) || this.IsPermitted(cell));
				}
				return cell.Suppressed;
			}).ToList<IDataSeries>();
			// The ToList above buffers the matches first, so cells is not modified while it is
			// being enumerated.
			foreach (IDataSeries item in toRemove)
			{
				cells.Remove(item);
			}
		}

		private void RemoveSuppressedCells(ItemSet cells)
		{
			List<IDataSeries> toRemove = cells.Where(cell => cell.Suppressed || SeriesExtensions.IsLatestWithdrawn(cell)).ToList<IDataSeries>();
			foreach (IDataSeries item in toRemove)
			{
				cells.Remove(item);
			}
		}

		private bool IsPermitted(IDataSeries cell)
		{
			if (cell.Provider.Encrypted)
			{
				// Without any exemption, cells from encrypted providers are never permitted.
				return this.exemptions.Any(exemption => exemption.Matches(cell));
			}
			return true;
		}

		private bool IsInstalled(IDataSeries cell)
		{
			// A cell is installed when any package source reports a base version under its name.
			return this.packageSources.Any(packageSource => packageSource.GetPackage(cell.Name).HasBaseVersion);
		}

		private void AddVersions(IList<IRateRecord> versions, IEnumerable<IDataSeries> cells)
		{
			foreach (IDataSeries cell in cells)
			{
				SortedSet<MajorMinorVersion> installedVersions = new SortedSet<MajorMinorVersion>();
				// Starts at the default value and is raised to the maximum LatestVersion across
				// all package sources.
				MajorMinorVersion highestInstalled = default(MajorMinorVersion);
				foreach (IPackageSource packageSource in this.packageSources)
				{
					VersionSet versionSet = packageSource.GetPackage(cell.Name);
					foreach (MajorMinorVersion item in versionSet.AllVersions)
					{
						installedVersions.Add(item);
					}
					highestInstalled = MajorMinorVersion.Max(highestInstalled, versionSet.LatestVersion);
				}
				this.AddVersionsForCell(cell, highestInstalled, installedVersions, versions);
			}
		}

		private void AddVersionsForCell(IDataSeries cell, MajorMinorVersion highestInstalled, SortedSet<MajorMinorVersion> installedVersions, IList<IRateRecord> versions)
		{
			IEnumerable<IRateRecord> newestFirst = (from version in cell.Items
			orderby version.VersionNumber
			select version).Reverse<IRateRecord>();
			List<IRateRecord> list = new List<IRateRecord>();
			foreach (IRateRecord version in newestFirst)
			{
				// Example: highest installed 1.2, and items 1.0(base), 1.1, 1.2, 1.3, 1.4; the
				// walk adds 1.4 and 1.3, then stops at 1.2, which gives [1.3, 1.4] after the
				// reverse. If 1.3 were a base version, the walk would stop right after adding it.
				if (version.VersionNumber <= highestInstalled)
				{
					break;
				}
				// An already installed base version ends the walk, while an installed non-base
				// version is only skipped.
				if (installedVersions.Contains(version.VersionNumber))
				{
					if (version.IsBase)
					{
						break;
					}
					continue;
				}
				if (version.IsBase)
				{
					list.Add(version);
					break;
				}
				list.Add(version);
			}
			// Restores ascending order, so the callers receive versions oldest first.
			list.Reverse();
			foreach (IRateRecord item in list)
			{
				versions.Add(item);
			}
		}

		private void ResolveDuplicateCells(ItemSet cells)
		{
			foreach (IGrouping<string, IDataSeries> grouping in cells.GroupBy(cell => cell.Name))
			{
				// When two or more selected cells share a name, a chooser is required; without
				// one, planning throws.
				if (grouping.Count<IDataSeries>() > 1)
				{
					if (this.ProviderCellChooser == null)
					{
						throw new InvalidOperationException(string.Format(ResourceStrings.GetString(374937), grouping.Count<IDataSeries>(), grouping.Key));
					}
					IDataSeries chosen = this.ProviderCellChooser.Combine(grouping);
					// GroupBy buffers its groups on first enumeration, so removing from cells here
					// does not disturb the grouping.
					foreach (IDataSeries item in grouping.Where(cell => !cell.Equals(chosen)))
					{
						cells.Remove(item);
					}
				}
			}
		}

		private readonly bool removeWithdrawn;

		private MeasureCombiner providerCellChooser;

		private readonly List<Catalog> products = new List<Catalog>();

		private readonly List<EntryFilter> cellSources = new List<EntryFilter>();

		private readonly List<EntryFilter> exclusionSources = new List<EntryFilter>();

		private readonly List<IPackageSource> packageSources = new List<IPackageSource>();

		private readonly List<IFilter> exemptions = new List<IFilter>();
	}
}
