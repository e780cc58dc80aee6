namespace ShrinkIt.Services;

public enum JobState
{
    Pending,
    Running,
    Completed,
    Failed,
    Cancelled,
}
