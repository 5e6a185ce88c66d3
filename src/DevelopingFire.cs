/*
 * Runs a spreading-fire callout. When the callout is accepted, it picks one of four sites based on
 * the player's department, lights a fire there, and schedules timed spread to more points nearby.
 * ActiveFires is the shared state: StartFire adds to it, TimeKeeper manages each fire about every
 * 50 ms and drops inactive ones, FireSpreader reads its count to decide whether to spread, and
 * stopFires empties it. Init must run CheckDept before anything indexes jobCoords. OnCancelBefore
 * sets callEnded so the manager loop stops and any spreader steps still waiting start nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalloutAPI;
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;

namespace DevelopingFire
{
    /// <summary>
    /// Registers the callout under the name "Developing Fire" with low selection probability; the
    /// base Callout class supplies the lifecycle methods overridden below.
    /// </summary>
    [CalloutProperties("Developing Fire", "Brisavo", "1.0", Callout.Probability.Low)]
    public class DevelopingFire : CalloutAPI.Callout
    {
        int jobSelect; //Decides which location and variables to use for the call
        bool isFireDept;
        bool callEnded; //Set when the call ends, so no fire starts and the fire loop stops after that.

        private List<FireScript.Fire> ActiveFires = new List<FireScript.Fire>(); //List to handle all active fires.
        const int ManageFireTimeout = 50; //How often fires should be managed.

        /// <summary>
        /// One generator per callout instance, used only by CheckDept to pick the site.
        /// </summary>
        private Random random = new Random();

        //List of all job locations
        public Vector3[] jobCoords = new Vector3[]
        {
            new Vector3(-1630.425f, -1077.682f, 13.053f),
            new Vector3(-1817.079f, 275.686f, 84.042f),
            new Vector3(-150.987f, 1483.499f, 291.116f),
            new Vector3(-1182.743f, -2917.946f, 13.945f),
        };

        //List of fire locations for individual callouts:
        public Vector3[] PierFire = new Vector3[]
        {
            new Vector3(-1634.308f, -1079.662f, 13.071f), //Primary location
            new Vector3(-1635.723f, -1084.56f, 13.049f), //Fire Spread location 1
            new Vector3(-1635.696f, -1090.966f, 13.029f), //Fire Spread location 2
            new Vector3(-1639.776f, -1094.605f, 13.026f), //Fire Spread location 3
            new Vector3(-1633.032f, -1100.826f, 13.024f), //Fire Spread location 4
            new Vector3(-1644.621f, -1101.106f, 13.019f), //Fire Spread location 5
        };

        /// <summary>
        /// Indices into these per-site arrays are hard-coded in FireSpreader, so reordering entries
        /// changes which points burn and when.
        /// </summary>
        public Vector3[] LSUFire = new Vector3[]
        {
            new Vector3(-1808.782f, 277.711f, 82.609f), //Primary Location
            new Vector3(-1806.865f, 271.897f, 80.599f), //Fire Spread location 1
            new Vector3(-1800.401f, 268.252f, 78.267f), //Fire Spread location 2
            new Vector3(-1795.728f, 269.705f, 76.853f), //Fire Spread location 3
            new Vector3(-1783.865f, 273.281f, 74.911f), //Fire Spread location 4
            new Vector3(-1773.351f, 272.51f, 72.546f), //Fire Spread location 5
            new Vector3(-1763.12f, 278.732f, 71.89f), //Fire Spread location 6
        };

        public Vector3[] VWHFire = new Vector3[]
        {
            new Vector3(-150.662f, 1474.019f, 290.896f), //Primary location
            new Vector3(-155.584f,1463.885f,291.299f), //Fire Spread location 1
            new Vector3(-165.356f, 1458.688f, 290.858f), //Fire Spread location 2
            new Vector3(-166.262f, 1449.236f, 291.08f), //Fire Spread location 3
            new Vector3(-174.122f, 1461.433f, 289.774f), //Fire Spread location 4
            new Vector3(-181.065f, 1465.61f, 289.501f), //Fire Spread location 5
            new Vector3(-184.052f, 1453.423f, 289.672f), //Fire Spread location 6
        };

        public Vector3[] LSIAFire = new Vector3[]
        {
            new Vector3(-1190.539f, -2922.076f, 13.945f), //Primary location
            new Vector3(-1200.746f, -2928.699f, 13.945f), //Fire Spread location 1
            new Vector3(-1196.835f, -2913.687f, 13.945f), //Fire Spread location 2
            new Vector3(-1191.771f, -2910.155f, 13.945f), //Fire Spread location 3
        };

        /// <summary>
        /// Sets the text and response values shown before acceptance; Init sets ShortName,
        /// ResponseCode and StartDistance again after InitBase.
        /// </summary>
        public DevelopingFire() : base()
        {
            ShortName = "Developing Fire";
            CalloutDescription = "A fire has been reported, and it appears to be growing quite rapidly. Attend and secure the scene." +
                "This will be a multi-agency major incident response, so please notify Fire Department to attend the scene. \n" +
                "MULTI-AGENCY RESPONSE PROTOCOL (POLICE): \n" +
                "POLICE ARE TO ATTEND THE SCENE AND SECURE THE AREA, PREVENTING INJURY TO THE PUBLIC WHERE POSSIBLE AND EVACUATING THE AREA. " +
                "THEY SHOULD ENSURE THAT FIRE RESOURCES HAVE BEEN NOTIFIED AND ARE TOWARDS THE INCIDENT." +
                "OFFICERS MAY TRY TO EXTINGUISH FIRES, BUT CARE MUST BE TAKEN AND OFFICERS SHOULD AVOID BECOMING A CASUALTY.\n" +
                "MULTI-AGENCY RESPONSE PROTOCOL (FIRE): \n" +
                "FIRE ARE TO ATTEND THE SCENE AND EXTINGUISH/PREVENT SPREAD OF FIRE. " +
                "THEY SHOULD ENSURE THAT POLICE RESOURCES HAVE BEEN NOTIFIED AND ARE TOWARDS THE INCIDENT." +
                "PD WILL LEAD IN SECURING THE SCENE, AND ANY CRIMINAL OFFENCES SHOULD BE HIGHLIGHTED TO THEM ONCE SCENE IS SAFE.";
            ResponseCode = 3;
            StartDistance = 100f;
        }

        //Called when callout is accepted
        public override async Task Init()
        {
            isFireDept = false;
            // Must come before the jobCoords lookup below, since jobSelect stays 0 until CheckDept
            // assigns it.
            CheckDept();
            // TimeKeeper is async void, so this returns at its first await and the manager loop
            // keeps running in the background until callEnded is set.
            TimeKeeper();

            // CheckDept only ever yields 0 to 3, matching the four jobCoords entries and the four
            // branches below.
            Vector3 spawnPoint = jobCoords[jobSelect];

            InitBase(spawnPoint);

            //Regardless of location and dept, this shouldn't change.
            ShortName = "Developing Fire";
            ResponseCode = 3;
            StartDistance = 100f;

            // The four branches differ only in the index, so each site starts its first fire at
            // the job coordinate itself with 10 flames and range 15, then hands off to
            // FireSpreader.
            if (jobSelect == 0) //Pier 
            {
                DrawSubtitle("[CONTROL] A fire has been reported, I've pushed details to your MDT.", 5000);
                StartFire(jobCoords[jobSelect], 10, 15, false);
                // Logs 1 here, because only the initial fire exists until FireSpreader's first 15
                // s delay ends.
                Debug.WriteLine("Active Fires:" + ActiveFires.Count.ToString());
                FireSpreader(jobSelect); //Onto the fire spreader that creates additional fires.
            }
            else if (jobSelect == 1) //LSU
            {
                DrawSubtitle("[CONTROL] A fire has been reported, I've pushed details to your MDT.", 5000);
                StartFire(jobCoords[jobSelect], 10, 15, false);
                Debug.WriteLine("Active Fires:" + ActiveFires.Count.ToString());
                FireSpreader(jobSelect);
            }
            else if (jobSelect == 2) //VWH
            {
                DrawSubtitle("[CONTROL] A fire has been reported, I've pushed details to your MDT.", 5000);
                StartFire(jobCoords[jobSelect], 10, 15, false);
                Debug.WriteLine("Active Fires:" + ActiveFires.Count.ToString());
                FireSpreader(jobSelect);
            }
            else if (jobSelect == 3) //LSIA
            {
                DrawSubtitle("[CONTROL] A fire has been reported, I've pushed details to your MDT.", 5000);
                StartFire(jobCoords[jobSelect], 10, 15, false);
                Debug.WriteLine("Active Fires:" + ActiveFires.Count.ToString());
                FireSpreader(jobSelect);
            }

            OnAccept(75.0f, BlipColor.Yellow, BlipSprite.BigCircle, 100);
        }

        /// <summary>
        /// Runs the base start logic first so AssignedPlayers is in use only after the framework
        /// has handled the start.
        /// </summary>
        public override void OnStart(Ped player)
        {
            base.OnStart(player);
            foreach(Ped p in AssignedPlayers)
            {
                // Gives every assigned player an extinguisher with 2000 ammo and equips it at
                // once, so police can tackle fires as the description allows.
                p.Weapons.Give(WeaponHash.FireExtinguisher, 2000, true, false);
            }
        }

        /// <summary>
        /// Branches are tested in order and the first match wins. For example, a San Andreas Fire
        /// Department member whose callsign starts with "LSPD" takes the first branch, so
        /// isFireDept stays false.
        /// </summary>
        private void CheckDept()
        {
            dynamic PlayerData = GetPlayerData();
            if (PlayerData.Department == "Los Santos Police Department" || PlayerData.Callsign.StartsWith("LSPD") || PlayerData.Callsign.StartsWith("CITY"))
            {
                // The upper bound jobCoords.Length (4) is exclusive, so any of the four sites 0-3 can be picked.
                jobSelect = random.Next(0, jobCoords.Length);
                return;
            }
            else if (PlayerData.Department == "San Andreas Park Rangers" || PlayerData.Callsign.StartsWith("PARKS") || PlayerData.Callsign.StartsWith("SAPR"))
            {
                // Random.Next returns the lower bound when both bounds are equal, so Park Rangers
                // always get site 2.
                jobSelect = random.Next(2, 2);
                return;
            }
            else if (PlayerData.Department == "Los Santos University Police" || PlayerData.Callsign.StartsWith("LSUP"))
            {
                // Same equal-bounds case: University Police always get site 1.
                jobSelect = random.Next(1, 1);
                return;
            }
            else if (PlayerData.Department == "San Andreas Fire Department")
            {
                // Fire Department players can draw any of the four sites, like police and
                // unrecognised departments.
                jobSelect = random.Next(0, jobCoords.Length);
                isFireDept = true;
                return;
            }
            else
            {
                Debug.WriteLine("SCP: Department name not recognised, rolling all available callout locations.");
                jobSelect = random.Next(0, jobCoords.Length);
            }
            return;
        }

        /// <summary>
        /// Every fire in the callout is created here, so callEnded, the height offset and the caps
        /// apply to every fire, and each new fire is registered in ActiveFires before it starts.
        /// </summary>
        private void StartFire(Vector3 firePos, int maxFlames, int maxRange, bool explosion)
        {
            if (callEnded) return; //FireSpreader's timers can still run out after the call has ended.
            firePos.Z -= 0.87f; //Fixes hovering fire
            // For example, maxRange 30 from LSUFire[3] passes unchanged, while a value of 45 would
            // be cut to 30.
            if (maxRange > 30)
            { //Limit max fire distance to prevent issues when spread is set to high.
                maxRange = 30;
            }

            if (maxFlames > 100)
            { //As above.
                maxFlames = 100;
            }
            var fire = new FireScript.Fire(firePos, maxFlames, false, maxRange, explosion);
            ActiveFires.Add(fire);
            fire.Start();
        }

        /// <summary>
        /// With onlyNearbyFires false, the distance test is skipped and every fire is removed,
        /// which is how OnCancelBefore uses it.
        /// </summary>
        private void stopFires(bool onlyNearbyFires, Vector3 pos, float distance = 35.0f)
        {
            // Loops over an array copy because removing from ActiveFires while enumerating the
            // list itself would throw.
            foreach (var item in ActiveFires.ToArray())
            {
                if (!onlyNearbyFires || Vector3.Distance(item.Position, pos) < distance)
                {
                    item.Remove(false);
                    ActiveFires.Remove(item);
                }
            }
        }

        //Spreads fire between the locations for each job location. Makes calls more Realistic and increases complexity.
        private async void FireSpreader(int jobSelect)
        {
            // Each site follows the same timeline: a fire at index 0 after 15 s, more after 45 s
            // total, and the last after 105 s total. Each later stage runs only while enough fires
            // are still active in ActiveFires, so putting fires out can halt the spread.
            if (jobSelect == 0) //Pier
            {
                await Delay(15000);

                // Only the pier's second fire is created with explosion set to true.
                StartFire(PierFire[0], 10, 15, true);
                Debug.WriteLine("Active Fires:" + ActiveFires.Count.ToString());

                await Delay(30000);
                // At this point the pier has its initial fire plus PierFire[0], so a count of 2
                // means neither has yet gone inactive and been dropped by TimeKeeper.
                if (ActiveFires.Count >= 2)
                {
                    StartFire(PierFire[1], 10, 15, false);
                    StartFire(PierFire[3], 15, 20, false);

                }

                await Delay(60000);
                // Requires at least 3 of the up to 4 fires started so far to still be active
                // before the last two are lit.
                if (ActiveFires.Count >= 3)
                {
                    StartFire(PierFire[2], 15, 20, false);
                    StartFire(PierFire[4], 15, 20, false);

                }
            }

            else if (jobSelect == 1) //LSU
            {
                await Delay(15000);
                StartFire(LSUFire[0], 10, 20, false);

                await Delay(30000);
                // The LSU, VWH and LSIA sites add three, three and two fires here, but use the
                // same threshold of 2 as the pier.
                if (ActiveFires.Count >= 2)
                {
                    StartFire(LSUFire[1], 10, 20, false);
                    StartFire(LSUFire[3], 15, 30, false);
                    StartFire(LSUFire[6], 10, 20, false);
                }

                await Delay(60000);
                if (ActiveFires.Count >= 3)
                {
                    StartFire(LSUFire[2], 10, 20, false);
                    StartFire(LSUFire[4], 10, 20, false);
                }
            }

            else if (jobSelect == 2) //VWH
            {
                await Delay(15000);
                StartFire(VWHFire[0], 10, 20, false);

                await Delay(30000);
                if (ActiveFires.Count >= 2)
                {
                    StartFire(VWHFire[1], 10, 20, false);
                    StartFire(VWHFire[3], 15, 30, false);
                    StartFire(VWHFire[6], 10, 20, false);
                }

                await Delay(60000);
                if (ActiveFires.Count >= 3)
                {
                    StartFire(VWHFire[2], 10, 20, false);
                    StartFire(VWHFire[4], 10, 20, false);
                }
            }

            else if (jobSelect == 3) //LSIA
            {
                await Delay(15000);
                StartFire(LSIAFire[0], 10, 20, false);

                await Delay(30000);
                if (ActiveFires.Count >= 2)
                {
                    StartFire(LSIAFire[1], 10, 20, false);
                    StartFire(LSIAFire[3], 15, 30, false);
                }

                await Delay(60000);
                // The LSIA site's last stage adds only one fire, leaving four fires at most on
                // that site.
                if (ActiveFires.Count >= 3)
                {
                    StartFire(LSIAFire[2], 10, 20, false);
                }
            }

        }

        /// <summary>
        /// Checks every 10 ms but acts only once more than ManageFireTimeout has passed. For
        /// example, after 60 ms elapsed, 60 &gt; 50, so every fire is managed and lastTime resets.
        /// </summary>
        private async void TimeKeeper()
        {
            var lastTime = DateTime.Now;
            while (!callEnded)
            {
                await Delay(10);
                if ((DateTime.Now - lastTime).TotalMilliseconds > ManageFireTimeout)
                {
                    lastTime = DateTime.Now;
                    // Works on a copy so inactive fires can be removed from ActiveFires during the
                    // pass; those removals lower the count that FireSpreader checks.
                    foreach (var item in ActiveFires.ToArray())
                    {
                        if (item.Active)
                        {
                            item.Manage();
                        }
                        else
                        {
                            ActiveFires.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows message as an on-screen subtitle for dur milliseconds, so 5000 keeps the control
        /// line up for 5 s.
        /// </summary>
        private void DrawSubtitle(string message, int dur)
        {
            BeginTextCommandPrint("STRING");
            AddTextComponentSubstringPlayerName(message);
            EndTextCommandPrint(dur, false);
        }

        public override void OnCancelBefore()
        {
            // Set before clearing, so TimeKeeper ends its loop and any FireSpreader stage still
            // waiting finds StartFire returning early, and no fire comes back after cleanup.
            callEnded = true;
            // Clears every tracked fire; the 150 m distance has no effect because onlyNearbyFires
            // is false.
            stopFires(false, jobCoords[jobSelect], 150.0f);
            Debug.WriteLine("Fires cleared. Active Fires:" + ActiveFires.Count.ToString());
        }
    }
}
