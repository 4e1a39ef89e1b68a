/*
 * Single asynchronous hook, TrackOnClose, for work done on close.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI;

public interface ICloseTracker
{
   Task TrackOnClose();
}
