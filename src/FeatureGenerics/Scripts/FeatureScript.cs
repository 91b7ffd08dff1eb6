using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace FeatureGenerics.Scripts
{
    /// <summary>
    /// Base of a device script: runs its actions one at a time and keeps the data they read.
    /// </summary>
    public abstract class FeatureScript
    {
        private readonly ICommunicationManager _commManager;
        private readonly SynchronizationContext _context;
        private readonly Queue<QueuedAction> _actions = new Queue<QueuedAction>();
        private QueuedAction _current;
        private int _openRequests;

        /// <param name="commManager">The communication manager.</param>
        /// <param name="context">Where completions are posted; null raises them at once.</param>
        protected FeatureScript(ICommunicationManager commManager, SynchronizationContext context)
        {
            _commManager = commManager;
            _context = context;
        }

        /// <summary>
        /// Raised when an action is done: its feature name, Read or Write, and for a Write whether
        /// the device answered Success.
        /// </summary>
        public event Action<string, ReadWriteStatus, bool> ActionCompleted;

        /// <summary>
        /// The tables that the actions fill, by feature name.
        /// </summary>
        public Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        /// <summary>
        /// True while an action runs or waits.
        /// </summary>
        public bool IsBusy
        {
            get { return _current != null || _actions.Count > 0; }
        }

        public DataTable GetData(string featureName)
        {
            return FeatureData[featureName];
        }

        public abstract List<ushort> UsedMemoryBanks();

        /// <summary>
        /// Queues an action. It is done when every request that it or one of its answers made has
        /// been answered.
        /// </summary>
        protected void QueueAction(Action action, string featureName, ReadWriteStatus readWrite, NetworkNode node)
        {
            _actions.Enqueue(new QueuedAction { Action = action, FeatureName = featureName, ReadWrite = readWrite });
            RunNext();
        }

        protected void ReadMemoryBank(ushort memoryBank, byte address, int length, Action<CommunicationMessage> callback, NetworkNode node)
        {
            _openRequests++;
            _commManager.ReadMemoryBank(node, memoryBank, address, length, message =>
            {
                try
                {
                    callback(message);
                }
                finally
                {
                    RequestAnswered();
                }
            });
        }

        /// <param name="acknowledge">Whether the action waits for the device's answer.</param>
        protected void WriteCommandEntry(ushort memoryBank, byte command, byte[] data, NetworkNode node, bool acknowledge)
        {
            if (!acknowledge)
            {
                _commManager.WriteCommandEntry(node, memoryBank, command, data, message => { });
                return;
            }

            _openRequests++;
            _commManager.WriteCommandEntry(node, memoryBank, command, data, message =>
            {
                _current.Succeeded &= message.Result == ReadWriteStatus.Success;
                RequestAnswered();
            });
        }

        private void RunNext()
        {
            if (_current != null || _actions.Count == 0)
                return;

            _current = _actions.Dequeue();
            // The action itself counts as a request until it returns.
            _openRequests = 1;
            try
            {
                _current.Action();
            }
            finally
            {
                RequestAnswered();
            }
        }

        private void RequestAnswered()
        {
            if (--_openRequests > 0)
                return;

            QueuedAction done = _current;
            _current = null;
            if (_context == null)
                RaiseActionCompleted(done);
            else
                _context.Post(state => RaiseActionCompleted(done), null);

            RunNext();
        }

        private void RaiseActionCompleted(QueuedAction done)
        {
            ActionCompleted?.Invoke(done.FeatureName, done.ReadWrite, done.Succeeded);
        }

        private class QueuedAction
        {
            public Action Action;
            public string FeatureName;
            public ReadWriteStatus ReadWrite;
            public bool Succeeded = true;
        }
    }
}
