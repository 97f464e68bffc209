namespace DataAccess.Model
{
    public static class State
    {
        public const int Registered = 0;

        public const int Active = 1;
    }
}
