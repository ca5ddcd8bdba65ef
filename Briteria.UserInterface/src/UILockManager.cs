using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Briteria.Logger;

namespace Briteria.UserInterface
{
    /// <summary>
    /// Counts overlapping tasks, so IsBusy stays true until the last one ends.
    /// </summary>
    public class UILockManager : INotifyPropertyChanged
    {
        public static UILockManager Instance { get; } = new UILockManager();

        public event PropertyChangedEventHandler PropertyChanged;

        private int _busyCount;

        public bool IsBusy => _busyCount > 0;

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Wraps the task as Task&lt;bool&gt; so untyped tasks get the same busy counting and error
        /// capture.
        /// </summary>
        public async Task Execute(Task task)
        {
            await Execute(WrapAsync(task));
        }

        public async Task<T> Execute<T>(Task<T> task)
        {
            // Reset on every call. With overlapping calls, this holds whatever was set last.
            ErrorMessage = null;
            SetBusy(+1);
            try
            {
                return await task;
            }
            catch (Exception ex)
            {
                // The exception is swallowed. The caller gets default(T) (null, 0 or false) and
                // must read ErrorMessage.
                Logger.Logger.Default.Log("UILockManager - task failed", LogType.Error, ex);
                ErrorMessage = ex.Message;
                return default(T);
            }
            finally
            {
                SetBusy(-1);
            }
        }

        private static async Task<bool> WrapAsync(Task task)
        {
            await task;
            return true;
        }

        private void SetBusy(int delta)
        {
            // Changed without locking, so the count stays consistent only if every call comes from
            // one thread.
            _busyCount += delta;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
        }
    }
}
