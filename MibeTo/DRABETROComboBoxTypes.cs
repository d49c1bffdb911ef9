/*
 * Enumerates editor kinds with explicit numeric codes. The last three members are aliases reusing
 * existing codes, so converting 3 to text may yield either name.
 */
namespace MibeTo
{
    public enum DRABETROComboBoxTypes
    {
        ComboBox = 0,
        Numeric = 1,
        DatePicker = 2,
        MonthPicker = 3,
        CheckBox = 4,
        Tree = 5,
        ListView = 6,
        Undoable = 7,
        TextBox = 8,
        TrafficLight = 9,
        ComboBoxList = 10,
        CustomComboRent = 11,
        CustomComboAPR = 12,
        URI = 13,

        // the kinds the pages name besides
        AutoSelect = 14,
        DynamicList = 15,
        YesNo = 16,
        Organisation = 17,
        /// <summary>
        /// NotSet is -1, outside the range 0 to 17 used by the distinct kinds.
        /// </summary>
        NotSet = -1,
        Month = MonthPicker,
        String = TextBox,
        Boolean = CheckBox
    }
}
