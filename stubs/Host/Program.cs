// Stand-in for the native map viewer that loads the three components. It is not the viewer: one
// command per dialog or feature creates the components as the viewer does, hands them callbacks
// that print one line each, and shows their windows over a plain Form that stands for the viewer's
// map window.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using AltitudeProfile;
using DialogStore;

namespace Host
{
    static class Program
    {
        static Form map;
        static WindowHandleStack window_stack;
        static GetTopWindowHandleFce get_top_window_fun = () => map.Handle;
        static AddTopMostWindowFce add_top_most_fun = window => Print("topmost add");
        static RemoveTopMostWindow remove_top_most_fun = window => Print("topmost remove");

        static ProfileChart profile;
        static AltitudeProfile.MoveToCoord profile_moveto_fun = (lat, lon) => { Print("moveto", lat, lon); profile.PaintEvent(IntPtr.Zero); };
        static DestroyDialog destroy_fun = () => { Print("destroy"); Application.Exit(); };
        static DrawCross draw_cross_fun = (hdc, lat, lon) => Print("cross", lat, lon);
        static SetActiveInterval set_active_interval_fun = (start, stop) => { Print("interval", start, stop); profile.PaintEvent(IntPtr.Zero); };

        static void Print(string what, params object[] values)
        {
            foreach (object value in values)
            {
                what += " " + Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            Console.WriteLine(what);
        }

        static double Number(string text)
        {
            return text.Equals("nan", StringComparison.OrdinalIgnoreCase) ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Metres between two coordinates on a sphere of the Earth's mean radius (haversine).
        /// </summary>
        static double Haversine(DialogStore.GeoCoord a, DialogStore.GeoCoord b)
        {
            double rad = Math.PI / 180;
            double dlat = (b.lat - a.lat) * rad, dlon = (b.lon - a.lon) * rad;
            double h = Math.Pow(Math.Sin(dlat / 2), 2) + Math.Cos(a.lat * rad) * Math.Cos(b.lat * rad) * Math.Pow(Math.Sin(dlon / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }

        static List<string[]> ReadLines()
        {
            List<string[]> lines = new List<string[]>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    lines.Add(words);
                }
            }
            return lines;
        }

        /// <summary>
        /// Track points from stdin, `lat lon height time [altitude2 ...]`, with distance_to_prev
        /// computed; the extra columns come back in altitudes.
        /// </summary>
        static List<DialogStore.TrackItem> ReadTrack(out List<double[]> altitudes)
        {
            List<DialogStore.TrackItem> track = new List<DialogStore.TrackItem>();
            altitudes = new List<double[]>();
            foreach (string[] words in ReadLines())
            {
                DialogStore.TrackItem item = new DialogStore.TrackItem();
                item.coord.lat = Number(words[0]);
                item.coord.lon = Number(words[1]);
                item.height = Number(words[2]);
                item.date = long.Parse(words[3], CultureInfo.InvariantCulture);
                item.distance_to_prev = track.Count > 0 ? Haversine(track[track.Count - 1].coord, item.coord) : 0;
                track.Add(item);
                double[] extra = new double[words.Length - 4];
                for (int i = 0; i < extra.Length; i++)
                {
                    extra[i] = Number(words[4 + i]);
                }
                altitudes.Add(extra);
            }
            return track;
        }

        static AltitudeProfile.TrackItem ProfileItem(DialogStore.TrackItem item)
        {
            AltitudeProfile.TrackItem result = new AltitudeProfile.TrackItem();
            result.coord.lat = item.coord.lat;
            result.coord.lon = item.coord.lon;
            result.height = item.height;
            result.date = item.date;
            result.distance_to_prev = item.distance_to_prev;
            return result;
        }

        static void GiveAdditionalAltitudes(double[] extra)
        {
            foreach (double altitude in extra)
            {
                profile.SetAdditionalAltitudes(altitude);
            }
        }

        static void Profile(string[] args, bool live)
        {
            List<double[]> altitudes;
            List<DialogStore.TrackItem> track = ReadTrack(out altitudes);
            profile = new ProfileChart();
            profile.InitializeTrackData(track.Count, 1 + (altitudes.Count > 0 ? altitudes[0].Length : 0));
            if (!live)
            {
                for (int i = 0; i < track.Count; i++)
                {
                    GiveAdditionalAltitudes(altitudes[i]);
                    profile.SetTrackData(ProfileItem(track[i]));
                }
                profile.AllInitDataInserted();
            }
            profile.DoModal(map.Handle, profile_moveto_fun, destroy_fun, draw_cross_fun, set_active_interval_fun);
            if (args.Length >= 3)
            {
                profile.SetIntervalFromExternal(int.Parse(args[1]), int.Parse(args[2]));
            }
            if (live)
            {
                int next = 0;
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += delegate
                {
                    if (next == track.Count)
                    {
                        timer.Stop();
                        return;
                    }
                    GiveAdditionalAltitudes(altitudes[next]);
                    profile.AppendTrackData(ProfileItem(track[next++]));
                };
                timer.Start();
            }
            Application.Run();
        }

        static void Spatial(string[] args)
        {
            double[] a = Array.ConvertAll(args, word => word == "spatial" ? 0 : Number(word));
            SpatialLibrary.FoundItemDelegate found = (lat, lon, id) => Print("found", lat, lon, id);
            using (SpatialLibrary.SpatialLibrary index = new SpatialLibrary.SpatialLibrary())
            {
                List<string[]> points = ReadLines();
                for (int i = 0; i < points.Count; i++)
                {
                    index.InsertPoint(Number(points[i][0]), Number(points[i][1]), i + 1);
                }
                Print("rectangle", a[1], a[2], a[3], a[4]);
                Print("count", index.ItersectionQuery(a[1], a[2], a[3], a[4], found));
                Print("nearest", a[5], a[6], a[7]);
                Print("count", index.NearestNeighbourQuery(a[5], a[6], (int)a[7], found));
                Print("delete 1", index.DeletePoint(Number(points[0][0]), Number(points[0][1]), 1));
                Print("rectangle", a[1], a[2], a[3], a[4]);
                Print("count", index.ItersectionQuery(a[1], a[2], a[3], a[4], found));
            }
        }

        static void ImportGpx(string[] args)
        {
            long folder_id = long.Parse(args[1]);
            SpatialLibrary.SpatialLibrary database = new SpatialLibrary.SpatialLibrary();
            ImportGPX import = new ImportGPX();
            int pending_count = -1;
            bool pending_temporary = false;
            import.Init(() => folder_id,
                (count, temporary) => { pending_count = count; pending_temporary = temporary; },
                (item, name) =>
                {
                    if (pending_count != -1)
                    {
                        Print("track " + name, pending_count, "temporary=" + pending_temporary);
                        pending_count = -1;
                    }
                    Print("point", item.lat, item.lon, item.ele, item.time);
                },
                (lat, lon) => Print("cross", lat, lon),
                (lat, lon) => Print("moveto", lat, lon),
                () => { Print("finished"); import.ShowPOIs(-90, -180, 90, 180); Application.Exit(); },
                database);
            import.ManageImportGPX(map.Handle);
            Application.Run();
        }

        static void Poi()
        {
            POI poi = new POI();
            poi.Init(new SpatialLibrary.SpatialLibrary(), (lat, lon) => Print("cross", lat, lon));
            Print("selectfolder", poi.SelectFolder(map.Handle));
            Print("managepois", poi.ManagePOIs(map.Handle, (out double lat, out double lon) =>
            {
                string[] words = Console.ReadLine().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                lat = Number(words[0]);
                lon = Number(words[1]);
                Print("map", lat, lon);
            }, (lat, lon) => Print("moveto", lat, lon)));
            poi.ShowPOIs(-90, -180, 90, 180);
        }

        static void NearestTrack()
        {
            NearestTrackSelection selection = new NearestTrackSelection();
            selection.Init(() => { Print("cancel"); selection.DestroyDialog(); Application.Exit(); });
            selection.ShowDialog(map.Handle);
            Application.Run();
        }

        static void Locations(string[] args)
        {
            MapsLocations locations = new MapsLocations();
            locations.Init(args[1]);
            Print("result", locations.ManageLocations(map.Handle));
            for (int i = 0; i < locations.getItemCount(); i++)
            {
                int local;
                string server, path, name;
                locations.GetItem(i, out local, out server, out path, out name);
                Print("location", local, server, path, name);
            }
        }

        static void ImportMapSteps(string[] args)
        {
            ImportMap import = new ImportMap();
            import.Init((source, destination, width, height) =>
                {
                    Print("chopper", source, destination, width, height);
                    return System.IO.File.Exists(source) ? 0 : 1;
                },
                (source, width, height) => { Print("mipmap", source, width, height); return 0; },
                (source, destination, first, other) => { Print("compression", source, destination, first, other); return 0; },
                (source, destination, width, height, first, other, type) => { Print("packaging", source, destination, width, height, first, other, type); return 0; },
                (chopped, compressed, parent) => { Print("cleaning", chopped, compressed, parent); return 0; },
                args[1]);
            Print("result", import.ShowImportMapDialog(map.Handle));
        }

        static void Merge()
        {
            MergeTracks merge = new MergeTracks();
            merge.Init(() =>
                {
                    string line = Console.ReadLine();
                    return line == null ? -1 : int.Parse(line.Trim());
                },
                (ids, count) => Print("merged", Array.ConvertAll(ids, id => (object)id)));
            Print("result", merge.ShowDialog(map.Handle));
        }

        static void Simplify()
        {
            List<double[]> altitudes;
            TrackSimplification simplification = new TrackSimplification();
            simplification.Init(Haversine);
            List<DialogStore.TrackItem> track = ReadTrack(out altitudes);
            simplification.InitializeTrackData(track.Count);
            track.ForEach(item => simplification.SetTrackData(item));
            simplification.ManageTrackSimplification(map.Handle);
            if (simplification.SavedFile != null)
            {
                Print("saved", simplification.SavedFile);
            }
        }

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Host COMMAND [ARGS]  (see README.md)");
                return 2;
            }
            map = new Form { Text = "Map (host stand-in)" };
            map.Show();
            window_stack = new WindowHandleStack();
            window_stack.Init(get_top_window_fun, add_top_most_fun, remove_top_most_fun);
            switch (args[0])
            {
                case "profile":
                    Profile(args, false);
                    break;
                case "live":
                    Profile(args, true);
                    break;
                case "spatial":
                    Spatial(args);
                    break;
                case "importgpx":
                    ImportGpx(args);
                    break;
                case "poi":
                    Poi();
                    break;
                case "movetolocation":
                    MoveToLocation move = new MoveToLocation();
                    move.Init((lat, lon) => Print("moveto", lat, lon));
                    Print("result", move.ShowDialog(map.Handle));
                    break;
                case "folders":
                    Print("result", new MapViewFolders().ManageFolders(map.Handle, true, args[1], args[2], args[3],
                        (web, tracks, pois) => Print("folders", web, tracks, pois)));
                    break;
                case "projection":
                    MapProjectionSettings projection = new MapProjectionSettings();
                    projection.Init((name, value) => Print("setting", name, value));
                    for (int i = 1; i < args.Length; i++)
                    {
                        projection.InsertProjectionSetting(args[i].Split('=')[0], args[i].Substring(args[i].IndexOf('=') + 1));
                    }
                    Print("result", projection.ShowMapProjectionSettingsDialog(map.Handle));
                    break;
                case "nearesttrack":
                    NearestTrack();
                    break;
                case "datetime":
                    long time;
                    int[] date = Array.ConvertAll(args, word => word == "datetime" ? 0 : int.Parse(word));
                    int result = new HelperFunctions().DateTimeToUnix(date[1], date[2], date[3], date[4], date[5], date[6], out time);
                    Print("time", time, "result", result);
                    break;
                case "locations":
                    Locations(args);
                    break;
                case "importmap":
                    ImportMapSteps(args);
                    break;
                case "mergetracks":
                    Merge();
                    break;
                case "simplify":
                    Simplify();
                    break;
                default:
                    Console.Error.WriteLine("unknown command " + args[0]);
                    return 2;
            }
            return 0;
        }
    }
}
