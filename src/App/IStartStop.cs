/*
 * Declares a paired Start and End contract with no arguments or results.
 */
namespace App
{
    public interface IStartStop
    {
        void Start();
        void End();
    }
}
