namespace ProValPlugin.CashFlows
{
}
