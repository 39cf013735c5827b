/*
 * Program-wide types: a preferences callback and the choices for update checks, order delivery and
 * order transfer.
 */
using System;

namespace Fenrinix
{
  public delegate void PreferencesEventHandler(Preferences preferences);

  public enum AutoUpdateFrequency { Never, EveryLaunch, EveryDay, EveryWeek, EveryMonth }

  public enum OrderDeliveryType { None, Postal, Carrier, Custom }

  public enum OrderTransferType { FtpUpload, HardDrive }
}
