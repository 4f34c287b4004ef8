/*
 * The game's selection enums, kept global as every script names them without a namespace: the
 * game mode, its difficulty and the vehicle driven. Level lists, scores and store items are keyed
 * by them.
 */

public enum GameMode
{
    Parking,
    CarWash,
    Sandbox
}

public enum GameDifficulty
{
    Normal,
    Hard
}

public enum VehicleType
{
    Car0,
    Car1,
    Car2,
    Car3,
    Car4,
    Car5,
    Car6,
    Car7,
    Car8,
    Car9,
    Car10,
    Car11,
    Car12,
    Car13,
    Car14
}
