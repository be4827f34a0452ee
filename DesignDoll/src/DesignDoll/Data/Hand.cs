/*
 * Defines the bend data for hands and feet. A hand holds 38 bend values starting at 0. A foot
 * holds 40 bend values starting at 50, plus an ankle scale kept as the string "100". Each list is
 * exposed read-only.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace DesignDoll
{
    [Serializable()]
    public class HandTagData : Data
    {
        public static int HAND_BEND_COUNT = 38;

        private List<float> _bendRangeList { get; set; }
        public ReadOnlyCollection<float> bendRangeList { get; protected set; }

        /// <summary>
        /// Nothing needs backfilling for older versions.
        /// </summary>
        public override void CheckOldVersion(int version)
        {
        }

        public HandTagData()
            : base(PropertyWindowType.HAND) {
            //リストマージ用に作っておく
            _bendRangeList = new List<float>();
            // The wrapper is created before the loop but still shows the values added afterwards,
            // since ReadOnlyCollection wraps the list instead of copying it.
            bendRangeList = new ReadOnlyCollection<float>(_bendRangeList);

            for (int i = 0; i < HAND_BEND_COUNT; i++)
            {
                _bendRangeList.Add(0);
            }

        }
    }

    [Serializable()]
    public class FootTagData : Data
    {

        public static int FOOT_BEND_COUNT = 40;
        //足首の曲げ値　足首用に50で初期化
        private List<float> _bendRangeList { get; set; }
        public ReadOnlyCollection<float> bendRangeList { get; protected set; }

        /// <summary>
        /// Kept as text rather than a number.
        /// </summary>
        public string AnkleScale { get; protected set; }

        public override void CheckOldVersion(int version)
        {
        }

        public FootTagData()
            : base(PropertyWindowType.FOOT) {
            //リストマージ用に作っておく
            _bendRangeList = new List<float>();
            bendRangeList = new ReadOnlyCollection<float>(_bendRangeList);
            for (int i = 0; i < FOOT_BEND_COUNT; i++)
            {
                _bendRangeList.Add(50);
            }
            AnkleScale = "100";
        }
    }
}
