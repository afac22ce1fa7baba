namespace TouchTracking
{
    // DELEGATE FOR TOUCH EVENT
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
