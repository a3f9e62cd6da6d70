/*
 * Validation state of a text box value: valid, invalid, or default.
 */
namespace ZaldeNix
{
    public enum TextBoxValueState
    {
        ValueState_Valid,
        ValueState_Invalid,
        ValueState_Default,
    }
}
