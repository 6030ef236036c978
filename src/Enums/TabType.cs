/*
 * Names the four tabs; TabData stores one of these per tab.
 */
namespace wellevia.Enums
{
    public enum TabType
    {
        Translation,
        Settings,
        Updates,
        About
    }
}
