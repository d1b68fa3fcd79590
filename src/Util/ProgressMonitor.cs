using System;
using System.Collections.Generic;

namespace DwarfManager.Util
{
    /// <summary>
    /// Tracks nested tasks. A task started while another runs fills that task's current step, and
    /// Step advances the innermost task. ProgressChanged gives the whole run's progress from 0 to
    /// 1; TaskChanged gives the name of the innermost task that has one.
    /// </summary>
    public class ProgressMonitor : IProgressMonitor
    {
        private class Task
        {
            public string Name;
            public int Work;
            public int Done;
        }

        private List<Task> tasks = new List<Task>();
        private string taskName;
        private float progress;

        public event Action<string> TaskChanged;
        public event Action<float> ProgressChanged;

        public void StartTask(string name, int work)
        {
            this.tasks.Add(new Task { Name = name, Work = work });
            this.Notify();
        }

        public void Step(int work)
        {
            this.tasks[this.tasks.Count - 1].Done += work;
            this.Notify();
        }

        public void Step()
        {
            this.Step(1);
        }

        public void EndTask()
        {
            this.tasks.RemoveAt(this.tasks.Count - 1);
            this.Notify();
        }

        private void Notify()
        {
            // Once the outermost task has ended, the last progress and name stay.
            if (this.tasks.Count == 0) { return; }

            float total = 0;
            string name = null;
            for (int i = this.tasks.Count - 1; i >= 0; i--)
            {
                Task task = this.tasks[i];
                // A task of no work adds nothing to the step it fills, and a task never goes
                // past its own end.
                total = task.Work > 0 ? Math.Min(1f, (task.Done + total) / task.Work) : 0f;
                if (name == null && !String.IsNullOrEmpty(task.Name)) { name = task.Name; }
            }

            if (name != null && name != this.taskName)
            {
                this.taskName = name;
                if (this.TaskChanged != null) { this.TaskChanged(name); }
            }
            if (total != this.progress)
            {
                this.progress = total;
                if (this.ProgressChanged != null) { this.ProgressChanged(total); }
            }
        }
    }
}
