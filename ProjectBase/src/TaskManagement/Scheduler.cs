using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ProjectBase.TaskManagement
{
	/// <summary>
	/// Used to schedule persistent tasks that will act on updated data.
	/// </summary>
	public static class Scheduler
	{
		/// <summary>
		/// A list of currently running <see cref="TaskTimer"/>s, each of which manages
		/// the running of a <see cref="Task"/> at scheduled intervals.
		/// </summary>
		private static List<TaskTimer> tasks = new List<TaskTimer>();

		/// <summary>
		/// Adds the specified task to the list of currently running tasks.  When the <see cref="Trigger"/>
		///  indicates that the task should run, the overriden <see cref="Task.Run"/> method of the specified task
		/// will be called.
		/// </summary>
		/// <param name="task">The <see cref="Task"/> to schedule.</param>
		/// <param name="trigger">The <see cref="Trigger"/> that determines when the task will run.</param>
		public static void ScheduleTask(Task task, Trigger trigger, object argument)
		{
			// The list is locked because a one-shot task removes itself on its timer's thread.
			lock (tasks)
			{
				if (tasks.FirstOrDefault(t => t.Task.Name == task.Name) != null)
					throw new Exception("A task with the same name already exists");
				TaskTimer timer = new TaskTimer(trigger, task, argument);
				tasks.Add(timer);
				timer.Begin();
			}
		}

		/// <summary>
		/// Cancels all running <see cref="TaskTimer"/>s of tasks with the given name and removes them from the
		/// registered task list.
		/// </summary>
		/// <param name="name">The name of the tasks to remove.</param>
		public static void RemoveTask(string name)
		{
			lock (tasks)
			{
				foreach (TaskTimer timer in tasks.Where(t => t.Task.Name == name))
					timer.Cancel();
				tasks.RemoveAll(t => t.Task.Name == name);
			}
		}

		/// <summary>
		/// Cancels a specific running <see cref="TaskTimer"/> and removes it from the registered task list.
		/// </summary>
		/// <param name="task">The <see cref="Task"/> associated with the timer to remove.</param>
		/// <param name="trigger">The <see cref="Trigger"/> associated with the timer to remove.</param>
		public static void RemoveTask(Task task, Trigger trigger)
		{
			lock (tasks)
			{
				TaskTimer timerToRemove = tasks.FirstOrDefault(t => t.Task.Equals(task) && t.Trigger.Equals(trigger));
				if (timerToRemove != null)
					timerToRemove.Cancel();
				tasks.Remove(timerToRemove);
			}
		}
	}

	/// <summary>
	/// Manages a timed task, runs the overriden <see cref="Task.Run"/> method of
	/// the managed task according to the timing requirements set at its instantiation.
	/// </summary>
	internal class TaskTimer
	{
		/// <summary>
		/// Governs when this <see cref="TaskTimer"/> will begin to run and how often it will run.
		/// </summary>
		private Trigger trigger;
		/// <summary>
		/// The system <see cref="Timer"/> to execute the task.
		/// </summary>
		private Timer timer;
		/// <summary>
		/// The actual <see cref="Task"/> to run when the timer ticks.
		/// </summary>
		private Task task;
		/// <summary>
		/// The function called by the <see cref="Timer"/> to execute the task.
		/// </summary>
		private TimerCallback timerDelegate;
		/// <summary>
		/// An object to pass to the task when it executes.
		/// </summary>
		private object argument;

		/// <summary>
		/// Gets a reference to the <see cref="Task"/> this <see cref="TaskTimer"/> manages.
		/// </summary>
		public Task Task { get { return this.task; } }

		/// <summary>
		/// Gets a reference to the <see cref="Trigger"/> that governs this <see cref="TaskTimer"/>.
		/// </summary>
		public Trigger Trigger { get { return this.trigger; } }

		/// <summary>
		/// Allocates a new <see cref="TaskTimer"/> to manage the specified task with the specified timing requirements.
		/// </summary>
		/// <param name="trigger">The <see cref="Trigger"/> to govern when the task is run.</param>
		/// <param name="task">The <see cref="Task"/> to run according to the timing requirements.</param>
		internal TaskTimer(Trigger trigger, Task task, object argument)
		{
			this.trigger = trigger;
			this.task = task;
			timerDelegate = new TimerCallback(OnTimer);
			this.argument = argument;
		}

		/// <summary>
		/// Called when the system <see cref="Timer"/> fires.  Calls the overridden
		/// <see cref="Task.Run"/> method of the managed <see cref="Task"/>.
		/// </summary>
		/// <param name="state">Object containing information used by the <see cref="Task.Run"/> method.</param>
		private void OnTimer(object state)
		{
			task.Run(this.argument);
			if (trigger.Period == TimeSpan.Zero)
				Scheduler.RemoveTask(task, trigger);
		}

		/// <summary>
		/// Stars the system timer using the timing requirements of the <see cref="Trigger"/>
		/// governing this <see cref="TaskTimer"/>.
		/// </summary>
		internal void Begin()
		{
			TimeSpan timeLeft = trigger.Begin.Subtract(DateTime.Now);
			if (timeLeft < TimeSpan.Zero)
				timeLeft = TimeSpan.Zero;
			timer = new Timer(timerDelegate);
			timer.Change(timeLeft, trigger.Period);
		}

		/// <summary>
		/// Cancels the system timer that runs the managed <see cref="Task"/>.
		/// </summary>
		internal void Cancel() { timer.Dispose(); }
	}
}
