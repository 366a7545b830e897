namespace ProjectBase.TaskManagement
{
	/// <summary>
	/// A unit of work that the <see cref="Scheduler"/> runs when its <see cref="Trigger"/> fires.
	/// Tasks are told apart by <see cref="Name"/>.
	/// </summary>
	public abstract class Task
	{
		protected Task(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Does the work; <paramref name="argument"/> is the object given to ScheduleTask.
		/// </summary>
		public abstract void Run(object argument);
	}
}
