/*
 * Names the application's main states; the main window's _STATE_0 holds one, and the serial poll
 * timer reads it to decide whether unanswered commands time out.
 */
using System.Windows.Forms;

namespace ValreVo
{
    // Enumeration type for main app state
    public enum serialState
    {
        START_UP,
        INITIALIZE,
        /// <summary>
        /// With SCRIPT_RUNNING, the only state in which a command left unanswered for 150 polls
        /// marks the connection lost.
        /// </summary>
        PERIODIC_QUERIES,
        SCRIPT_RUNNING,
        SINGLE_STEPPING,
        USR_CMD_FROM_GUI_CTRL,
        TERMINAL_MANUAL_ENTRY,
        TERMINAL_ENTRY_INACTIVE,
        CONFIGURE_DEVICES, // diagnostic configure state
        LASER_A_1X_QUERY,
        LASER_B_1X_QUERY,
        LASER_C_1X_QUERY,
        LASER_D_1X_QUERY,
        LASER_E_1X_QUERY,
        LASER_F_1X_QUERY,
        LASER_G_1X_QUERY,
        LASER_H_1X_QUERY,
        LASER_ALL_1X_QUERY,
        DELAY_5_SECONDS
    };
}
