/*
 * Handler signature whose payload is a ChangeMonthYearEventArgs instance.
 */
namespace MibeTo
{
    public delegate void ChangeMonthYearEventHandler(object sender, ChangeMonthYearEventArgs e);
}
