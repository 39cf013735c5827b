/*
 * Abstract base that decides whether a string location is contained, lets callers raise an
 * Invalidated event, and gives subclasses a dispose hook.
 */
using System;

namespace Fenrinix.Core.Validators
{
	public abstract class Validator : IDisposable
	{
		public event EventHandler Invalidated;

		public Validator()
		{
		}

		~Validator()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Invalidate()
		{
			OnInvalidated(EventArgs.Empty);
		}

		/// <summary>
		/// Null or non-string input returns false; strings reach the abstract overload.
		/// </summary>
		public virtual bool Contains(object obj)
		{
			string str = obj as string;
			if (str == null)
			{
				return false;
			}
			return Contains(str);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected void OnInvalidated(EventArgs e)
		{
			if (Invalidated != null)
			{
				 Invalidated(this, e);
			}
		}

		public abstract bool Contains(string location);
	}
}
