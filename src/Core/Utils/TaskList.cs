using System.Collections.Generic;

namespace Fenrinix.Core.Utils
{
   /// <summary>
   /// The thread-safe "queue" structure is meant to queue the tasks for the following execution.
   /// </summary>
   public class TaskList
   {
      /// <summary>
      /// List item.
      /// </summary>
      public class Item
      {
         /// <summary>
         /// Next item.
         /// </summary>
         public Item Next;
         /// <summary>
         /// Object value.
         /// </summary>
         public ITask Value;
         /// <summary>
         /// Object priority.
         /// </summary>
         public int Priority;

         /// <summary>
         /// Creates an instance of the generic object.
         /// </summary>
         /// <param name="value">Actual value.</param>
         /// <param name="priority">Object priority.</param>
         public Item(ITask value, int priority)
         {
            Next = null;
            Value = value;
            Priority = priority;
         }
      }

      /// <summary>
      /// Singly linked list with higher priorities first; next holds the task last handed out by
      /// Next.
      /// </summary>
      protected Item list;
      protected TaskScheduler owner;
      protected ITask next;

      public TaskList() : this(null) { }

      public TaskList(TaskScheduler owner)
      {
         this.owner = owner;
         list = null;
      }
      /// <summary>
      /// Adds an object to the list.
      /// </summary>
      /// <param name="value">Object value.</param>
      public void Add(ITask value)
      {
        Add(value, 0);
      }

      /// <summary>
      /// Adds an object to the list.
      /// </summary>
      /// <param name="value">Object value.</param>
      /// <param name="priority">Object's priority.</param>
      public void Add(ITask value, int priority)
      {
         Item item, prev, insert;
         // A new item goes right after the last item with a strictly higher priority, so among
         // equal priorities the newest comes first. Example: priorities 5, 3, 3, 0 plus a new 3
         // give 5, 3 (new), 3, 3, 0.
         lock (this)
         {
            // Compares the current and new values:
            prev = null;
            item = list;
            insert = null;
            bool added = true;
            // A task equal to the one last taken by Next is not queued again.
            if (next != null && next.Equals(value))
            {
              item = null;
              added = false;
            }
            while (item != null)
            {
               if (item.Value.Equals(value))
               {
                  // An equal task already queued is not duplicated; it moves up to where a new
                  // item of this priority would go, if that is earlier than its place. insert only
                  // reflects items before the match, and the moved item keeps its stored Priority.
                  if (prev != null && prev != insert)
                  {
                     prev.Next = item.Next;
                     if (insert != null)
                     {
                        item.Next = insert.Next;
                        insert.Next = item;
                     }
                     else
                     {
                        item.Next = list;
                        list = item;
                     }
                  }
                  added = false;
                  break;
               }
               if (item.Priority > priority) insert = item;
               prev = item;
               item = item.Next;
            }

            // Creates a new item with the specified priority
            if (added)
            {
               if (insert != null)
               {
                  item = new Item(value, priority);
                  item.Next = insert.Next;
                  insert.Next = item;
               }
               else
               {
                  item = new Item(value, priority);
                  item.Next = list;
                  list = item;
               }
            }
         }
         // Makes the scheduler be woken:
         if (owner != null)
         {
            // The scheduler is woken outside the lock, and also when nothing was added.
            owner.Invalidate();
         }
      }

      /// <summary>
      /// Adds an object to the end of the list.
      /// </summary>
      /// <param name="task">Object value.</param>
      public void Retry(ITask task)
      {
         // Appends at the very tail with priority 0, behind every queued item, with no duplicate
         // check and without waking the owner. Later Adds of priority 0 are still placed before
         // it.
         lock (this)
         {
            Item item = list;
            while (item != null && item.Next != null)
            {
               item = item.Next;
            }
            if (item != null)
            {
               item.Next = new Item(task, 0);
            }
            else
            {
               list = new Item(task, 0);
            }
         }
      }

      /// <summary>
      /// Determines whether the list contains a specific object which matches
      /// the specified identifier.
      /// </summary>
      /// <param name="id">Object identifier.</param>
      /// <returns>Identification of the object available.</returns>
      public bool Contains(object id)
      {
         if (id != null)
         {
            lock (this)
            {
               Item item = list;
               // The task last taken by Next still counts as contained.
               if (next != null && next.MatchID(id))
               {
                 return true;
               }
               while (item != null)
               {
                  if (item.Value.MatchID(id))
                  {
                     return true;
                  }
                  item = item.Next;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Removes the specified object from the list.
      /// </summary>
      /// <param name="task">Object.</param>
      public void Remove(ITask task)
      {
         lock (this)
         {
            Item prev = null, item = list;
            while (item != null)
            {
               // Matches by reference, not Equals, and removes only the first occurrence; the task
               // last taken by Next is not affected.
               if (item.Value == task)
               {
                  if (prev != null)
                  {
                     prev.Next = item.Next;
                  }
                  else
                  {
                     list = item.Next; // Deletes the first occurance of the task
                  }
                  break;
               }
               prev = item;
               item = item.Next;
            }
         }
      }

      /// <summary>
      /// Removes the specified identifier from all tasks of the list.
      /// </summary>
      /// <param name="id">Identifier.</param>
      public void Remove(object id)
      {
         lock (this)
         {
            if (id != null)
            {
               Item prev = null;
               for (Item item = list; item != null; item = item.Next)
               {
                  // Removes every match; prev stays on the last kept item, so consecutive matches
                  // unlink correctly.
                  if (item.Value.MatchID(id))
                  {
                     if (prev != null)
                     {
                        prev.Next = item.Next;
                     }
                     else
                     {
                        list = item.Next;
                     }
                  }
                  else
                  {
                     prev = item;
                  }
               }
            }
            else
            {
               // A null id clears the whole queue.
               list = null;
            }
         }
      }

      /// <summary>
      /// Determines whether the list is empty.
      /// </summary>
      public bool IsEmpty
      {
         get
         {
            bool res;
            lock (this)
            {
               // The task last returned by Next is not counted.
               res = (list == null);
            }
            return res;
         }
      }

      /// <summary>
      /// Gets the next task in our priority queue.
      /// </summary>
      public ITask Next
      {
         get
         {
            ITask res = null;
            lock (this)
            {
               if (list != null)
               {
                  // Pops the head, which has the highest priority. next is overwritten even with
                  // null on an empty list, which ends Add's duplicate guard for the previous task.
                  res = list.Value;
                  list = list.Next;
               }
               this.next = res;
            }
            return res;
         }
      }

      /// <summary>
      /// Returns the text presentation of an object.
      /// </summary>
      public override string ToString()
      {
         string res = "(";
         lock (this)
         {
            for (Item item = list; item != null; item = item.Next)
            {
               if (res.Length > 1)
                  res += ",";
               // Shows the items' hash codes, not the tasks', each with its priority.
               res += item.GetHashCode()+"/"+item.Priority;
            }
         }
         res += ")";
         return res;
      }
   }
}
