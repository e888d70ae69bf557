/*
 * Declares the handler type for user-activity change events, with sender and arguments.
 */
namespace myPBXwrap
{
    public delegate void UserActivityChangedHandler(object sender, UserActivityChangedEventArgs args);
}
