/*
 * Task status values; Scheduled is 0, so an unset status reads as Scheduled.
 */
namespace ALService.Tasks
{
    public enum TaskStatuses 
    { 
        Scheduled, 
        Running, 
        Done, 
        Error, 
        Warning, 
        Text,
        WaitingToStart
    }
}
