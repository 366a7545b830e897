using System;

namespace ProjectBase.TaskManagement
{
	/// <summary>
	/// Defines when a task is to run and its recurrence, if any.
	/// </summary>
	public class Trigger
	{
		/// <summary>
		/// Gets the time of day that marks the beginning of this <see cref="Trigger"/>
		/// </summary>
		public DateTime Begin { get; private set; }

		/// <summary>
		/// Gets the duration between executions of this <see cref="Trigger"/>
		/// </summary>
		public TimeSpan Period { get; private set; }

		/// <summary>
		/// Allocates a new <see cref="Trigger"/> that runs once on the specified date/time.
		/// </summary>
		/// <param name="begin">The date and time that this <see cref="Trigger"/> fires.</param>
		public Trigger(DateTime begin) : this(begin, TimeSpan.Zero) { }

		/// <summary>
		/// Allocates a new <see cref="Trigger"/>, specifying
		/// a start <see cref="DateTime"/> and a recurrence period.
		/// </summary>
		/// <param name="begin">The <see cref="DateTime"/> when this <see cref="Trigger"/> should run.</param>
		/// <param name="period">The <see cref="TimeSpan"/> between each run of this <see cref="Trigger"/>.</param>
		public Trigger(DateTime begin, TimeSpan period)
		{
			Begin = begin;
			Period = period;
		}
	}
}
