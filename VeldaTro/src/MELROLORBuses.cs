/*
 * Defines the bus signal and bus type enumerations, plus two field attributes that attach a unit
 * interval group and per-bit names to EDDRBus members. UnitIntervalGroup.Of reads a member's group
 * back by reflection on the enum field of that name. The Description texts give each member its
 * display label.
 */
namespace VeldaTro
{
  using System.ComponentModel;

  /// <summary>
  /// Only DQ, DQS, DQS#, DM and CB are data signals: DM is the one DataWriteOnly member, the other
  /// four are DataReadWrite, and every remaining member is None.
  /// </summary>
  public enum EDDRBus
  {
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CK0")]
    CK0,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CK0#")]
    CK0Not,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CK1")]
    CK1,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CK1#")]
    CK1Not,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CKE")]
    CKE,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CS#")]
    CS,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("RAS#")]
    RAS,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CAS#")]
    CAS,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("WE#")]
    WE,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("ACT#")]
    ACT,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("ADDR")]
    ADDR,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("BG")]
    BG,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("BA")]
    BA,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.DataReadWrite)]
    [Description("DQ")]
    DQ,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.DataReadWrite)]
    [Description("DQS")]
    DQS,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.DataReadWrite)]
    [Description("DQS#")]
    DQSNot,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.DataWriteOnly)]
    [Description("DM")]
    DM,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.DataReadWrite)]
    [Description("CB")]
    CB,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("RESET#")]
    RESET,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("PAR")]
    PAR,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("ODT#")]
    ODT,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("CA")]
    CA,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("ZQ")]
    ZQ,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("C")]
    C,
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("ALERT#")]
    ALERT,
    /// <summary>
    /// ADDRDDR4 is the only member with BitNames: 18 names for indices 0 to 17, where bits 14, 15
    /// and 16 double as WE#, CAS# and RAS#.
    /// </summary>
    [BitNames(new string[] { "ADDR[0]", "ADDR[1]", "ADDR[2]", "ADDR[3]", "ADDR[4]", "ADDR[5]", "ADDR[6]", "ADDR[7]", "ADDR[8]", "ADDR[9]", "ADDR[10]", "ADDR[11]", "ADDR[12]", "ADDR[13]", "ADDR[14]/WE#", "ADDR[15]/CAS#", "ADDR[16]/RAS#", "ADDR[17]" })]
    [UnitIntervalGroup(UnitIntervalGroup.EUnitIntervalGroup.None)]
    [Description("ADDR/CMD")]
    ADDRDDR4
  }

  /// <summary>
  /// Undefined comes first, so it is the default value of an unset bus type; the MELROLOR4 members split
  /// on a 2.5GHz clock.
  /// </summary>
  public enum EBusType
  {
    [Description("Undefined")]
    Undefined,
    [Description("MELROLOR3")]
    MELROLOR3,
    /// <summary>
    /// The Description text carries the clock split that the member name spells as LT2500 or
    /// GT2500.
    /// </summary>
    [Description("MELROLOR4 < 2.5GHz")]
    MELROLOR4LT2500,
    [Description("MELROLOR4 > 2.5GHz")]
    MELROLOR4GT2500,
    [Description("LPDDR2")]
    LPDDR2,
    [Description("LPDDR3")]
    LPDDR3
  }
}

namespace VeldaTro
{
  using System;

  /// <summary>
  /// Which unit interval option applies to a signal of an EDDRBus member.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class UnitIntervalGroup : Attribute
  {
    /// <summary>
    /// None comes first, so it is the default value of an unset EUnitIntervalGroup.
    /// </summary>
    public enum EUnitIntervalGroup { None, DataReadWrite, DataWriteOnly }

    public UnitIntervalGroup(EUnitIntervalGroup group)
    {
      Group = group;
    }

    /// <summary>
    /// The private setter means the group is fixed once the constructor has set it.
    /// </summary>
    public EUnitIntervalGroup Group { get; private set; }

    /// <summary>
    /// The group on the given bus's EDDRBus member.
    /// </summary>
    public static EUnitIntervalGroup Of(EDDRBus bus)
    {
      // Reads the group by name. bus.ToString() gives the member name, GetField finds the enum
      // field with that name, and Attribute.GetCustomAttribute reads the attribute on it. For
      // example, EDDRBus.DM gives "DM", then the DM field, then DataWriteOnly. A value that is not
      // a defined member, such as (EDDRBus)99, turns into the text "99". No field has that name,
      // so GetField returns null and GetCustomAttribute throws ArgumentNullException.
      return ((UnitIntervalGroup)GetCustomAttribute(typeof(EDDRBus).GetField(bus.ToString()), typeof(UnitIntervalGroup))).Group;
    }
  }

  /// <summary>
  /// Names of the single bits of an EDDRBus member, index for index.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class BitNames : Attribute
  {
    public BitNames(string[] names)
    {
      // The array reference is stored as given, not copied, so later changes to the caller's array
      // show through Names.
      Names = names;
    }

    public string[] Names { get; private set; }
  }
}
