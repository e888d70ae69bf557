namespace myPBXwrap {
	public class UserActivityChangedEventArgs : System.EventArgs
	{
		public UserActivityChangedEventArgs(bool IsActive)
		{
			this.IsActive = IsActive;
		}

        public bool IsActive { get; private set; }
    }
}
