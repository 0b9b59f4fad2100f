/*
 * Holds the settings of one game object as public fields: names of idle and walk animations in two
 * eight-slot arrays, class, movement and collision types, speed, timer, divert names, combat
 * values, a default size of 16 by 16, and the AMSP sprite source. It has no behaviour of its own.
 */
using Scorpion.Export;
using System;

namespace Scorpion.Import
{
    public class BackboneObject
    {
        public string[] IdleAnims = new string[8];
        public string[] WalkAnims = new string[8];

        public ClassTypes ClassType;
        public MoveTypes MoveType;
        public CollisionTypes CollisionType;

        public double Speed;
        public string Name;
        public string Divert_Spawn;
        public string Divert_Attack;
        public string Divert_Timer;
        public double Timer;
        public AMSP Object;

        public int ChangesToObjectType { get; internal set; }
        public int DieFrame;
        public int DieFrameTotal;
        public int AttackDelay;
        public int Damage;
        public int Energy;
        public int Height = 16;
        public int Width = 16;
        public string Divert_PlayerProjectileCollision;
        public bool ChangesToObject;
        public int YOffset;
    }
}
