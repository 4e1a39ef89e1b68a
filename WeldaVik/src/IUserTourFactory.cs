/*
 * Contract for a named factory that creates AbstractUserTour instances.
 */
using TORVOVO.Presentation;

namespace TORVOVO.Shell
{
    public interface IUserTourFactory
    {
        string Name { get; }

        AbstractUserTour CreateTour();
    }
}
