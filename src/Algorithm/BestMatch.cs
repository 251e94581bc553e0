/*
 * Stores one match result: a position, an angle, the highest vote count, and vote arrays held
 * either as separate X and Y arrays or as one combined array. The constructors copy the caller's
 * arrays and Clone makes a deep copy, so instances share no arrays with each other or with the
 * caller.
 */
using System;

namespace ImageLib.Algorithm
{
    public class BestMatch : ICloneable
    {
        private double _dX;
        private double _dY;
        private double _dTheta;
        private int _maxVotes;
        /// <summary>
        /// Each instance sets only one layout: the X/Y constructor leaves _votesxy null, and the
        /// combined constructor leaves _votesx and _votesy null.
        /// </summary>
        private int[] _votesx;
        private int[] _votesy;
        private int[] _votesxy;

        public double X
        {
            get { return _dX; }
        }
        public double Y
        {
            get { return _dY; }
        }
        public double Theta
        {
            get { return _dTheta; }
        }

        public int MaxVotes
        {
            get { return _maxVotes; }
        }

        /// <summary>
        /// The property returns the stored array itself, not a copy, so writing through it changes
        /// this instance. Use Clone to get an independent copy.
        /// </summary>
        public int[] VotesX
        {
            get { return _votesx; }
        }

        public int[] VotesY
        {
            get { return _votesy; }
        }

        public int[] VotesXY
        {
            get { return _votesxy; }
        }

        public BestMatch(double x, double y, double theta, int maxVotes, int[] votesX, int[] votesY)
        {
            _dX = x;
            _dY = y;
            _dTheta = theta;
            _maxVotes = maxVotes;
            _votesx = new int[votesX.Length];
            _votesy = new int[votesY.Length];
            Array.Copy(votesX, _votesx, votesX.Length);
            Array.Copy(votesY, _votesy, votesY.Length);

        }

        public BestMatch(double x, double y, double theta, int maxVotes, int[] votesXY)
        {
            _dX = x;
            _dY = y;
            _dTheta = theta;
            _maxVotes = maxVotes;
            _votesxy = new int[votesXY.Length];
            Array.Copy(votesXY, _votesxy, votesXY.Length);
        }

        /// <summary>
        /// Copies every field, cloning each array that is not null and leaving null arrays null.
        /// </summary>
        private BestMatch(BestMatch bestMatch)
        {
            _dX = bestMatch._dX;
            _dY = bestMatch._dY;
            _dTheta = bestMatch._dTheta;
            _maxVotes = bestMatch._maxVotes;
            _votesx = bestMatch._votesx != null ? (int[])bestMatch._votesx.Clone() : null;
            _votesy = bestMatch._votesy != null ? (int[])bestMatch._votesy.Clone() : null;
            _votesxy = bestMatch._votesxy != null ? (int[])bestMatch._votesxy.Clone() : null;
        }
        public object Clone()
        {
            return new BestMatch(this);
        }
    }
}
