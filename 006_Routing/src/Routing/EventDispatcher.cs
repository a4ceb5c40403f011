using System;
using System.Collections.Generic;
using OBBEBEX;

namespace Routing
{
    /// <summary>
    /// Carries events between the panes of one plug-in instance. Chart tasks published before the
    /// charts pane has registered its handler wait in a queue and are handed over, in order, when
    /// it registers.
    /// </summary>
    internal class EventDispatcher
    {
        private readonly List<Action> chartsChangedHandlers = new List<Action>();

        private readonly List<Action> chartsRefreshedHandlers = new List<Action>();

        private readonly Queue<ChartTask> pendingChartTasks = new Queue<ChartTask>();

        private Action<ChartTask> chartTaskHandler;

        internal void RegisterChartsChanged(Action handler)
        {
            chartsChangedHandlers.Add(handler);
        }

        internal void RegisterChartsRefreshed(Action handler)
        {
            chartsRefreshedHandlers.Add(handler);
        }

        /// <summary>
        /// Route settings (routing points, ship dimensions) changed, so the charts on the route
        /// must be worked out again.
        /// </summary>
        internal void NotifyChanged()
        {
            foreach (Action handler in chartsChangedHandlers.ToArray())
            {
                handler();
            }
        }

        /// <summary>
        /// The vessel model was saved, so the charts and the optimiser's check of the route are
        /// refreshed.
        /// </summary>
        internal void UpdateValidationUi()
        {
            foreach (Action handler in chartsRefreshedHandlers.ToArray())
            {
                handler();
            }
        }

        internal void RegisterChartTaskHandler(Action<ChartTask> handler)
        {
            chartTaskHandler = handler;
            while (pendingChartTasks.Count > 0)
            {
                handler(pendingChartTasks.Dequeue());
            }
        }

        internal void Publish(ChartTask task)
        {
            QueueChartTask(task);
        }

        internal void QueueChartTask(ChartTask task)
        {
            if (chartTaskHandler == null)
            {
                pendingChartTasks.Enqueue(task);
                return;
            }
            chartTaskHandler(task);
        }
    }
}
