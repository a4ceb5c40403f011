/*
 * Keeps a status message in step with the charts picked in a grid view, either by row selection or
 * by clicking an element. Each selected row or clicked element's data context goes through the
 * supplied mapping function, which turns it into chart names. Selected and clicked names are kept
 * apart, and each change is published as one merged, duplicate-free status through the window
 * messenger. Entering the grid republishes the status, and leaving it clears the status only when
 * no rows are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Routing
{
		internal class ChartListController
		{
				private readonly Func<object, string[]> funcChartFromVM;

				private readonly WindowMessenger mercury;

				private readonly RadGridView chartList;

				/// <summary>
				/// Chart names from the last click; an empty array means nothing is clicked, and it
				/// is kept apart from the grid selection.
				/// </summary>
				private string[] clickedCharts = new string[0];

				private IEnumerable<string> selectedCharts = new List<string>();

				public ChartListController(WindowMessenger messenger, Grid grid, RadGridView charts, Func<object, string[]> chartFromVM)
				{
						funcChartFromVM = chartFromVM;
						mercury = messenger;
						chartList = charts;
						((DataControl)ChartList).SelectionChanged += new EventHandler<SelectionChangeEventArgs>(OnSelectionChanged);
						grid.MouseEnter += new MouseEventHandler(OnMouseEnter);
						grid.MouseLeave += new MouseEventHandler(OnMouseLeave);
				}

				private void OnSelectionChanged(object sender, SelectionChangeEventArgs e)
				{
						try
						{
								// One row can map to several chart names, so the arrays are
								// flattened; ToArray fixes the result, so later reads do not walk
								// the grid's selection again.
								IEnumerable<string> charts = ((DataControl)ChartList).SelectedItems
										.Select(ChartsFromItem)
										.SelectMany(s => s);
								selectedCharts = charts.ToArray();
								PublishStatus(BuildStatus());
						}
						catch (Exception error)
						{
								CrashLogger.LogReport(ErrorReport.FromException(ResourceStrings.GetString(48429), error));
						}
				}

				/// <summary>
				/// Gets FuncChartFromVM
				/// </summary>
				public Func<object, string[]> FuncChartFromVM => funcChartFromVM;

				/// <summary>
				/// Gets Mercury
				/// </summary>
				private WindowMessenger Mercury => mercury;

				/// <summary>
				/// Gets ChartList
				/// </summary>
				private RadGridView ChartList => chartList;

				private void OnMouseLeave(object sender, MouseEventArgs e)
				{
						// While rows stay selected, the status is left showing after the pointer
						// leaves.
						if (!selectedCharts.Any())
						{
								PublishStatus(string.Empty);
						}
				}

				private void OnMouseEnter(object sender, MouseEventArgs e)
				{
						PublishStatus(BuildStatus());
				}

				public void HandleChartClick(object sender, MouseEventArgs e)
				{
						try
						{
								// Any exception here, including from the mapping function, is
								// swallowed, so a failed click simply changes nothing.
								FrameworkElement element = sender as FrameworkElement;
								string[] charts = FuncChartFromVM.Invoke(element.DataContext);
								if (charts.Any())
								{
										SelectClicked(charts);
								}
						}
						catch (Exception)
						{
						}
				}

				public void HandleChartClickToggle(object sender, MouseEventArgs e)
				{
						try
						{
								FrameworkElement element = sender as FrameworkElement;
								if (element == null)
								{
										return;
								}
								string[] charts = FuncChartFromVM.Invoke(element.DataContext);
								if (charts.Any())
								{
										DeselectClicked(charts);
								}
						}
						catch (Exception)
						{
						}
				}

				private void SelectClicked(string[] charts)
				{
						// Publishes only when the clicked set really changes; a repeat click on
						// the same charts does nothing.
						if (!MatchesClicked(charts))
						{
								clickedCharts = charts;
								PublishStatus(BuildStatus());
						}
				}

				private void DeselectClicked(string[] charts)
				{
						// Clears only when the toggled charts match the current clicked set, so
						// toggling a different element leaves it alone.
						if (MatchesClicked(charts))
						{
								clickedCharts = new string[0];
								PublishStatus(BuildStatus());
						}
				}

				/// <summary>
				/// Matches when counts are equal and every name is found in the clicked set:
				/// ["A","B"] against ["B","A"] gives counts 2 and 2, and an intersect count of 2,
				/// so true.
				/// </summary>
				private bool MatchesClicked(string[] charts)
				{
						if (((IEnumerable<string>)charts).Count() == clickedCharts.Count())
						{
								return charts.Intersect(clickedCharts).Count() == ((IEnumerable<string>)charts).Count();
						}
						return false;
				}

				public void PublishStatus(string status)
				{
						try
						{
								// The status travels as one field of a queued message; any failure
								// while sending is ignored.
								Mercury.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(48448)).AddField(ResourceStrings.GetString(48429), status));
						}
						catch (Exception)
						{
						}
				}

				private string BuildStatus()
				{
						// Merges selected and clicked names: selected {A,B} and clicked {B,C}
						// yield A, B and C once each, joined by the separator string.
						HashSet<string> hashSet = new HashSet<string>(selectedCharts);
						foreach (string text in clickedCharts)
						{
								if (!hashSet.Contains(text))
								{
										hashSet.Add(text);
								}
						}
						return string.Join(ResourceStrings.GetString(2283), hashSet);
				}

				private string[] ChartsFromItem(object item)
				{
						return FuncChartFromVM.Invoke(item);
				}
		}
}
