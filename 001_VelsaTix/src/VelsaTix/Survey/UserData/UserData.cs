namespace VelsaTix.Survey.UserData
{
}
