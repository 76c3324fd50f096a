using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenvoro
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public sealed class ZenvoroProjectEventAttribute : Attribute
	{
		private readonly ProjectEventType eventType;
		private readonly int? priority;
		
		/// <summary>
		/// Omitting priority leaves it null, which sorts ahead of any numeric priority.
		/// </summary>
		public ZenvoroProjectEventAttribute(ProjectEventType eventType) : this(eventType, null) { }
		public ZenvoroProjectEventAttribute(ProjectEventType eventType, int priority) : this(eventType, (int?)priority) { }
		
		private ZenvoroProjectEventAttribute(ProjectEventType eventType, int? priority)
		{
			this.eventType = eventType;
			this.priority = priority;
		}
		
		public ProjectEventType EventType { get { return eventType; } }
		public int? Priority { get { return priority; } }
		
		/// <summary>
		/// Order: null attributes first, then null priority before any set priority, then ascending
		/// priority, then EventType order. Example: null, 1, 5.
		/// </summary>
		public static int Compare(ZenvoroProjectEventAttribute x, ZenvoroProjectEventAttribute y) {
			if (x == null) {
				if (y == null) { 
					return 0;
				} else {
					return -1;
				}
			} else {
				if (y == null) { 
					return 1;
				}
			}
	
			int result = Comparer.Default.Compare(x.Priority, y.Priority);
			if (result != 0) {
				if (x.priority.HasValue && y.priority.HasValue) {
					// We don't invert the sort here,as we want high-priority items first (as will be the case if priority is null)
				} else {
					// If this was a null priority, the entry WITH the priority should be second in our list
					result = x.priority.HasValue ? 1 : -1;
				}
				return result;
			} else {
				result = Comparer.Default.Compare(x.EventType, y.EventType);
				if (result != 0) {
					return result;
				}
			}
	
			return 0;
		}
	}
	
	public class ZenvoroProjectEventComparer : IComparer<ZenvoroProjectEventAttribute>
	{
		public int Compare(ZenvoroProjectEventAttribute x, ZenvoroProjectEventAttribute y) {
			return ZenvoroProjectEventAttribute.Compare(x, y);
		}
	}
}
