using System.Windows.Forms;

/// <summary>
/// Enumeration for Lasers A through H
/// </summary>
public enum Lasers { LASER_A = 1,LASER_B, LASER_C, LASER_D, LASER_E, LASER_F, LASER_G, LASER_H };
