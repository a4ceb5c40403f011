/*
 * Drives a prompt for clearing the ordered sequence stored in AppSettings2.OrderedSequence. The
 * prompt is hidden while that value is -1. The state is re-read at construction and on every
 * BusyChanged. Reset sets Unsure to ask for confirmation, and No clears it. Yes logs the current
 * Sequence, writes -1, then re-reads, which hides the prompt.
 */
#nullable enable
namespace Routing;

using System;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

internal class SequenceResetPrompt : NotifyPropertyChangedBase
{
#region Constructor and Helper methods

    public SequenceResetPrompt(BusyTracker viewModel, string chartName)
    {
        Hidden = true;
        ProcessSequenceChange();
        // Keeps Sequence and Hidden in step with the setting whenever the tracker's busy state
        // changes.
        viewModel.BusyChanged += ProcessSequenceChange;

        ResetCommand = new RelayCommand2(() => { Unsure = true; });

        YesCommand = new RelayCommand2((() =>
        {
            var log = new SessionLogger(chartName, ResourceStrings.GetString(459893));
            try {
                log.Log(string.Format(@"User has requested ordering chart {0}.", Sequence));

                AppSettings2.OrderedSequence = -1;
            }
            catch (Exception e)                 {
                log.LogException(e);
            }
            finally                         {
                // Runs even if the write throws, so the displayed state matches the stored setting
                // and the log is always flushed.
                ProcessSequenceChange();
                log.Flush();
            }
        }));

        NoCommand = new RelayCommand2(() =>
        {
            Unsure = false;
        });
    }

    /// <summary>
    /// Adapter that matches the BusyChanged signature; its arguments are ignored.
    /// </summary>
    private void ProcessSequenceChange(object? sender, ComponentKind e, bool notify)    {
        ProcessSequenceChange();
    }

    private void ProcessSequenceChange()    {
        Sequence = AppSettings2.OrderedSequence;
        Hidden = Sequence == -1;
        // Every refresh clears Unsure, so a pending confirmation is dismissed when busy state
        // changes.
        Unsure = false;
    }


#endregion


#region Command Properties

    public RelayCommand2 ResetCommand { get; set; }

    public RelayCommand2 YesCommand { get; set; }

    public RelayCommand2 NoCommand { get; set; }

#endregion


#region Chart properties

    public bool Hidden
    {
        get { return _hidden; }
        set { SetProperty(ref _hidden, value, nameof(Hidden)); }
    }
    bool _hidden = false;


    public bool Unsure
    {
        get { return _unsure; }
        set { SetProperty(ref _unsure, value, nameof(Unsure)); }
    }
    bool _unsure = false;


    public int Sequence
    {
        get { return _sequence; }
        set { SetProperty(ref _sequence, value, nameof(Sequence)); }
    }
    int _sequence = -1;

#endregion
}
