namespace Interfaces
{
    public enum AnswerType
    {
        Text = 0,
        Currency = 1,
        Percentage = 2,
        Boolean = 3,
        Units = 4,
        People = 5,
        Area = 6,
        URI = 7,
        Years = 10,
        Months = 11,
        Weeks = 12,
        Days = 13,
        Hours = 14,
        Year = 20,
        YearAndMonth = 21,
        Date = 22,
        DateTime = 23,
        List = 25,
        Rent = 30,
        Tree = 99,
        Object = 100
    }
}
