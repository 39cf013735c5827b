/*
 * Declares shared types that have no behaviour of their own: task and logger contracts, delegates
 * for reading and writing resources as XML and for undo manager events, and enums for calendar
 * layout and text, holiday kinds and knob positions.
 */
using System;
using System.Xml;

namespace Fenrinix.Core.Utils
{
  public interface ITask
  {
    bool Run();
    void Complete();
    bool MatchID(object id);
  }

  public interface ILogger
  {
    bool IsDebugEnabled { get; }
    bool IsInfoEnabled { get; }
    bool IsWarningEnabled { get; }
    bool IsErrorEnabled { get; }
    bool IsFatalEnabled { get; }
    string LogsFolder { get; }
    int LogLevel { get; set; }
    void Debug(object message);
    void Info(object message);
    void Warning(object message);
    void Error(object message);
    void Fatal(object message);
  }

  public delegate object ResourceParseHandler(XmlReader reader);
  public delegate void ResourceWriteHandler(XmlWriter writer);
  public delegate void UndoManagerEventHandler(UndoManager manager);

  public enum CalendarGridStyle { None, Rectangle }

  public enum CalendarMiniCalStyle { None, Left, BottomRight }

  public enum CalendarMonth { January, February, March, April, May, June, July, August, September, October, November, December }

  public enum CalendarNumberStyle { None, Min, Max }

  public enum CalendarTextCaseStyle { Capitalized, Uppercase, Lowercase }

  public enum CalendarTitleStyle { None, TopCenter, BottomRight }

  public enum HolidayType { Normal, Public, National, Local, Custom }

  /// <summary>
  /// Horizontal bits sit in the low byte and vertical bits in the next byte, so one X flag and one
  /// Y flag combine without overlap. For example, MaxXMidY is 0x004 | 0x200 = 0x204, and masking it
  /// with Xs gives 0x004.
  /// </summary>
  [Flags]
  public enum KnobStyle
  {
    Undefined = 0,
    MinX = 0x001, MidX = 0x002, MaxX = 0x004, Xs = MinX | MidX | MaxX,
    MinY = 0x100, MidY = 0x200, MaxY = 0x400, Ys = MinY | MidY | MaxY,
    MinXMinY = MinX | MinY, MidXMinY = MidX | MinY, MaxXMinY = MaxX | MinY,
    MinXMidY = MinX | MidY, MidXMidY = MidX | MidY, MaxXMidY = MaxX | MidY,
    MinXMaxY = MinX | MaxY, MidXMaxY = MidX | MaxY, MaxXMaxY = MaxX | MaxY
  }
}
