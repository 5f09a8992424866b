// "category" of a task.
public enum TASK_CATEGORY
{
	DAILY_TASK = 1,
	ACHIEVEMENT = 2,
}
