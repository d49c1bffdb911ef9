namespace ProValPlugin.Sections
{
}
