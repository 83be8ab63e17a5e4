/*
 * Builds an altitude-and-speed profile chart for a track that a host feeds in point by point, with
 * host callbacks passed in as function pointers through DoModal. SetTrackData cleans up each point
 * before storing it in active_track: it fills in fake or carried-forward dates and interpolates
 * missing dates and heights. It also accumulates distance and break-free time and tracks running
 * minimum and maximum values; AppendTrackData adds the sliding display window and throttled
 * redraws on top. ComputeParams turns the visible range into pixel scales shared by DrawChart,
 * DrawAxes, MousePositionChanged and GetIndexFromPixel. DrawChart also fills pixel_idx_arr, which
 * maps screen columns back to track indexes, and reports ascent, descent, distance and span
 * through ValuesComputed. InitializeTrackData must run before any point is added, and
 * SetWindowSize before DrawChart, because DrawChart clears pixel_idx_arr.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Globalization;

using DialogStore;


namespace AltitudeProfile
{
    /// <summary>
    /// Holds one track plus its drawing state; every public entry point reads or changes the same
    /// fields, so calls are expected on a single thread.
    /// </summary>
    public class ProfileChart : IAltitudeProfile
    {
        public event ValuesComputedEventHandler ValuesComputed;
        public event NeedRedrawEventHandler NeedRedraw;
        /// <summary>
        /// Seconds between the first accepted point and the newest one; when every date was 0 these
        /// are the fake counters 1, 2, 3 and so on.
        /// </summary>
        public long getTrackInterval { get { return date_stop - date_start; } }

        /*******************************************
         * Graph parameters + members
         *******************************************/
        private int margin = 20;
        /// <summary>
        /// A gap between consecutive dates larger than this adds nothing to time_from_start, so the
        /// ElapsedTimeNoBreaks axis closes pauses: points at dates 100 and 1000 differ by 900,
        /// which is above 300, so the second gets the same break-free time as the first.
        /// </summary>
        private int MAX_BREAK_TIME = 300;
        /// <summary>
        /// Number of height series per point; series 0 comes from the track item, series 1 and up
        /// come from SetAdditionalAltitudes.
        /// </summary>
        private int altitude_count;

        private int width;                          
        private int height;
        private int left;
        private int top;

        /// <summary>
        /// -1 shows the whole track; any other value is a window length, in axis seconds, measured
        /// back from the newest point.
        /// </summary>
        private int show_mode_amount = -1;
        private DateTime last_redraw = DateTime.Now;
        /// <summary>
        /// With -1 every append redraws, since the elapsed seconds are always at least -1.
        /// </summary>
        private int redraw_interval = -1;
        /// <summary>
        /// Selected interval as indexes into active_track; after SetBoundaryByIdx either both are
        /// -1 or both are set.
        /// </summary>
        private int left_boundary = -1;
        private int right_boundary = -1;

        private List<InternalTrackItem> active_track;           // наблюдаемый пройденный трек
        private double active_min_speed;                        // минимально достигнутая скорость
        private double active_max_speed;                        // максимально достигнутая скорость
        private double active_min_height;                       // минимально достигнутая высота
        private double active_max_height;                       // максимально достигнутая высота
        private double active_x_step;                           // число пикселей на метр / секунду
        private double active_y_alt_step;                       // число пикселей на метр высоты
        private double active_y_spd_step;                       // число пикселей на км/ч
        private int track_data_batch_count;
        private long fake_date;                                 // выдуманная дата (начиная с 1), в случае однократного вызова append_track_data с date=0
        private bool use_fake_date;                             // Если True, дата в значении трека исправляется на fake_date

        //Ht maps idx to the last avaliable height
        private int[] last_avail_height_idx;
        /// <summary>
        /// Index of the last point that had a real date, or -1 before the first one; points after
        /// it carry copied dates until the next real date lets SetTrackData interpolate them.
        /// </summary>
        private int last_avail_date_idx;

        private int draw_start_idx;                         // индекс первой точки трека для графика
        private long draw_date_start;                       // дата начала отображения графика (отн-о трека)
        private long date_start;                            // дата начала трека
        private long date_stop;                             // дата конца трека
        /// <summary>
        /// Break-free times of the first drawn point and of the newest point, used as the
        /// ElapsedTimeNoBreaks axis range.
        /// </summary>
        private long draw_time_no_breaks_start;
        private long time_no_breaks_stop;
        private double draw_distance_start;                 // расстояние пройденное до начала отображения
        private double distance_start;                      // расстояние пройденное до начала трека
        private double distance_stop;                       // расстояние до конца трека

        private Pen pen_black = new Pen(Color.Black);       // стиль линий оси
        private Font font_black = new Font(FontFamily.GenericSansSerif, 8.0f, FontStyle.Regular); // стиль надписей оси

        /// <summary>
        /// Tick spacing candidates, scaled by powers of multiplier in ComputeSteps: a desired step
        /// of 37 brackets to 10, and 10*4 = 40 is the nearest candidate.
        /// </summary>
        private double[] steps = new double[] { 1, 2, 2.5, 4, 5 };
        private int multiplier = 10;

        /// <summary>
        /// Time tick candidates in seconds; with the large multiplier, any desired step below it
        /// picks straight from this list, so a desired step of 250 s gives 300 s.
        /// </summary>
        private double[] time_steps = new double[] { 1, 2, 5, 10, 30, 60, 120, 300, 600, 1800, 3600, 7200, 10800, 14400, 21600, 43200, 86400, 86400, 86400 * 2, 86400 * 5 };
        private int time_multiplier = 10 * 60 * 60 * 24;

        public bool isShownAltitude
        {
            get { return isAltitude; }
            set { isAltitude = value; }
        }
        public bool isShownSpeed
        {
            get { return isSpeed; }
            set { isSpeed = value; }
        }

        private bool isAltitude;
        private bool isSpeed;
        private XAxisValues xaxis;
        /// <summary>
        /// Smoothing window in the same units as dates; height averaging looks half of it ahead and
        /// half behind, so 0 averages only points with the same date.
        /// </summary>
        private int averaging_amount;
        /// <summary>
        /// Set by ShowLocation; PaintEvent marks it when no interval is selected.
        /// </summary>
        private InternalTrackItem last_selected_point = null;

        /// <summary>
        /// Host callbacks stored by DoModal; draw_cross_fun and moveto_fun are called without null
        /// checks, so DoModal must come before PaintEvent or ShowLocation.
        /// </summary>
        private MoveToCoord moveto_fun;
        private DestroyDialog destroy_fun;
        private DrawCross draw_cross_fun;
        private SetActiveInterval set_active_interval_fun;

        /// <summary>
        /// True from DoModal until DestroyWindow; AppendTrackData raises NeedRedraw only while it
        /// is set.
        /// </summary>
        private bool is_shown;
        /// <summary>
        /// The exact delegate instances are kept so DestroyWindow can unsubscribe them.
        /// </summary>
        private ValuesComputedEventHandler values_computed_handler;
        private NeedRedrawEventHandler need_redraw_handler;
        /// <summary>
        /// Changing the axis rescales but keeps draw_start_idx, which was found against whichever
        /// axis was active when the window was last set.
        /// </summary>
        public XAxisValues XAxis
        {
            get { return xaxis; }
            set
            {
                xaxis = value;
                ComputeParams();
            }
        }
        /// <summary>
        /// Stored only; it takes effect on the next DrawChart.
        /// </summary>
        public int AveragingAmount
        {
            get { return averaging_amount; }
            set { averaging_amount = value; }
        }
        /// <summary>
        /// Recomputes the first drawn index with a binary search over the current track, then
        /// rescales.
        /// </summary>
        public int ShowModeAmount
        {
            get { return show_mode_amount; }
            set
            {
                show_mode_amount = value;
                draw_start_idx = FindStartPosition(show_mode_amount);
                ComputeParams();
            }
        }
        public int RedrawInterval
        {
            get { return redraw_interval; }
            set { redraw_interval = value; }
        }
        /// <summary>
        /// Binary search for the last index whose axis value is at or below the newest value minus
        /// last_time, assuming axis values never decrease; it returns 0 if none qualifies. Example
        /// with dates 0, 10, 20, 30, 40 and last_time 25: start_time is 15, mid 2 (20 &gt; 15) sets
        /// upper to 2, mid 1 sets lower to 1, then mid 1 equals lower and the loop stops, returning
        /// index 1 (date 10).
        /// </summary>
        private int FindStartPosition(int last_time)
        {
            if (last_time == -1)
            {
                return 0;
            }
            if (active_track.Count == 0)
            {
                return 0;
            }
            long start_time;
            if (xaxis == XAxisValues.ElapsedTimeNoBreaks)
            {
                start_time = active_track[active_track.Count - 1].time_from_start - last_time;
            } else
            {
                start_time = active_track[active_track.Count - 1].date - last_time;
            }
            // Входит в элемент list[lower, upper)
            int lower = 0;
            int upper = active_track.Count;
            while (lower < upper)
            {
                int mid = (lower + upper) / 2;
                if ((xaxis == XAxisValues.ElapsedTimeNoBreaks ? active_track[mid].time_from_start : active_track[mid].date) > start_time)
                {
                    upper = mid;
                }
                else
                {
                    if (lower == mid)
                    {
                        break;
                    }
                    lower = mid;
                }
            }
            return lower;
        }
        /// <summary>
        /// Pixels outside the plotted columns map to -1, which SetBoundaryByIdx then treats as an
        /// open end.
        /// </summary>
        public void SetBoundary(int left, int right)
        {
            SetBoundaryByIdx(GetIndexFromPixel(left), GetIndexFromPixel(right));
        }
        /// <summary>
        /// Fills a missing end: (-1, 50) becomes (draw_start_idx, 50), and (30, -1) becomes (30,
        /// last index). A full interval is sent to the host; clearing both ends sends (0, -1) only
        /// if a point with a nonzero date was selected.
        /// </summary>
        public void SetBoundaryByIdx(int _left_boundary, int _right_boundary)
        {
            left_boundary = _left_boundary;
            right_boundary = _right_boundary;
            if (left_boundary == -1 && right_boundary != -1)
            {
                left_boundary = draw_start_idx;
            }
            if (right_boundary == -1 && left_boundary != -1)
            {
                right_boundary = active_track.Count - 1;
            }
            if (left_boundary != -1 && right_boundary != -1)
            {
                set_active_interval_fun?.Invoke(left_boundary, right_boundary);
            } else if (last_selected_point != null && last_selected_point.date != 0)
            {
                set_active_interval_fun?.Invoke(0, -1);
            }
            
        }

        public ProfileChart()
        {
        }

        /// <summary>
        /// Takes an interval from the host, echoes it back through set_active_interval_fun in
        /// SetBoundaryByIdx, and asks the form to repaint if anyone listens.
        /// </summary>
        public int SetIntervalFromExternal(int start_idx, int stop_idx)
        {
            SetBoundaryByIdx(start_idx, stop_idx);
            NeedRedraw?.Invoke(this, new EventArgs());
            return 0;
        }
        /// <summary>
        /// Draws markers on the host's device context; both ends of an interval take precedence
        /// over the single selected point.
        /// </summary>
        public int PaintEvent(IntPtr hdc)
        {
            if (left_boundary != -1 && right_boundary != -1)
            {
                // Рисуем маркер
                draw_cross_fun(hdc, active_track[left_boundary].coord.lat, active_track[left_boundary].coord.lon);
                draw_cross_fun(hdc, active_track[right_boundary].coord.lat, active_track[right_boundary].coord.lon);
            } else if (last_selected_point != null && last_selected_point.date != 0)
            {
                draw_cross_fun(hdc, last_selected_point.coord.lat, last_selected_point.coord.lon);
            }
            return 0;
        }

        /// <summary>
        /// Stores the callbacks, creates the form and wires its handlers before ComputeParams, then
        /// shows it modelessly with Form.Show, so the call returns immediately.
        /// </summary>
        public int DoModal(IntPtr hwnd,
            [MarshalAs(UnmanagedType.FunctionPtr)] MoveToCoord moveto_fun,
            [MarshalAs(UnmanagedType.FunctionPtr)] DestroyDialog destroy_fun,
            [MarshalAs(UnmanagedType.FunctionPtr)] DrawCross draw_cross_fun,
            [MarshalAs(UnmanagedType.FunctionPtr)] SetActiveInterval set_active_interval_fun
           )
        {
            this.moveto_fun = moveto_fun;
            this.destroy_fun = destroy_fun;
            this.draw_cross_fun = draw_cross_fun;
            this.set_active_interval_fun = set_active_interval_fun;
            
            form = new AltProfileForm(this);
            ValuesComputed += values_computed_handler = new ValuesComputedEventHandler(form.ValuesComputed);
            NeedRedraw += need_redraw_handler = new NeedRedrawEventHandler(form.NeedRedraw);
            is_shown = true;
            ComputeParams();

            // The handle is read before the form is pushed, so the form's owner is the window that
            // was on top before it.
            IntPtr oldWindow = Tools.windowHandleStack.GetTopWindowHandle();
            Tools.windowHandleStack.AddTopMostWindow(form.Handle);

            form.Show(new WHandle(oldWindow));
            return 0;
        }
        /// <summary>
        /// pixel_idx_arr holds index+1 per column, with 0 meaning no point landed there, so empty
        /// columns are skipped to the right. Example: with margin 20, pix_x 25 is column 5; if
        /// columns 5 and 6 are empty and column 7 holds 43, the result is 42.
        /// </summary>
        private int GetIndexFromPixel(int pix_x)
        {
            if (pixel_idx_arr != null && (pix_x - margin) >= 0 && (pix_x - margin) < pixel_idx_arr.Length)
            {
                int _pix_x = pix_x - margin;
                try
                {
                    // The array read comes before the length test, so scanning past the last
                    // column throws; the handler below returns the last column's index, or -1 if
                    // it is empty.
                    while (pixel_idx_arr[_pix_x] == 0 && _pix_x < pixel_idx_arr.Length)
                    {
                        _pix_x++;
                    }
                } catch (IndexOutOfRangeException)
                {
                    // -1 from the value, since pixel_idx_arr contains value+1
                    return pixel_idx_arr[pixel_idx_arr.Length-1] - 1;
                }

                // -1 from the value, since pixel_idx_arr contains value+1
                return pixel_idx_arr[_pix_x] - 1;
            } else
            {
                return -1;
            }
        }
        /// <summary>
        /// Centers the host map on the point under the cursor and remembers it for PaintEvent; it
        /// does not request a repaint.
        /// </summary>
        public void ShowLocation(int pix_x, int pix_y)
        {
            int arr_idx = GetIndexFromPixel(pix_x);
            if (arr_idx != -1)
            {
                InternalTrackItem item = active_track[arr_idx];
                last_selected_point = item;
                moveto_fun(item.coord.lat, item.coord.lon);
            }
        }

        /*******************************************
         * Track data 
         *******************************************/
        public int InitializeTrackData(int count, int altitude_count)
        {
            // An existing active_track is kept, so a second call keeps appending to the same list,
            // and count only sizes a newly created list. Fake dating restarts at 1, and the
            // extra-altitude buffer is discarded.
            this.altitude_count = altitude_count;
            last_avail_height_idx = new int[altitude_count];
            if (active_track == null)
            {
                active_track = new List<InternalTrackItem>(count);
            }
            track_data_batch_count = count;
            fake_date = 1;
            use_fake_date = true;
            additional_altitudes = null;
            additional_altitudes_pos = 0;
            return 0;
        }
        /// <summary>
        /// Zeroing date_start matters: SetTrackData treats an empty list with date_start 0 as a
        /// fresh track and resets the min/max values. ComputeParams then hits index 0 of the empty
        /// list, catches the exception and leaves the old scales as they were.
        /// </summary>
        public int ClearTrackData()
        {
            additional_altitudes = null;
            additional_altitudes_pos = 0;
            active_track = null;
            left_boundary = right_boundary = -1;
            last_selected_point = null;
            draw_start_idx = 0;
            draw_date_start = 0;
            date_start = 0;
            date_stop = 0;
            time_no_breaks_stop = 0;
            draw_time_no_breaks_start = 0;
            draw_distance_start = 0.0;
            distance_start = 0.0;
            distance_stop = 0.0;
            InitializeTrackData(0, 1);
            ComputeParams();
            return 0;
        }
        /// <summary>
        /// SetTrackData drops points until one has both a date and a height, so the list can still
        /// be empty here.
        /// </summary>
        public int AppendTrackData(TrackItem track)
        {
            SetTrackData(track);

            if (active_track.Count == 0)
            {
                return 0;
            }

            // Moves the first drawn index forward so the window covers at most show_mode_amount
            // seconds back from the newest point, counted without breaks on that axis, as
            // FindStartPosition counts them.
            if (show_mode_amount != -1)
            {
                // Example: with show_mode_amount 600, a newest date of 5000 and a start date of
                // 4300, the difference 700 exceeds 600, so the start index moves on. The loop
                // stops at the newest point at the latest, where the difference is 0.
                while ((xaxis == XAxisValues.ElapsedTimeNoBreaks ? time_no_breaks_stop - active_track[draw_start_idx].time_from_start : track.date - active_track[draw_start_idx].date) > show_mode_amount)
                {
                    draw_start_idx++;
                }
            }

            if (is_shown)
            {
                // Throttles redraws. The timestamp is reset only in DrawChart, so a redraw
                // that never paints will trigger again on every append.
                if ((DateTime.Now - last_redraw).TotalSeconds >= redraw_interval) {
                    ComputeParams();
                    NeedRedraw(this, new EventArgs());
                }
            }

            return 0;
        }

        /// <summary>
        /// After a bulk load this sets the scales once, since appends only rescale while the form
        /// is shown and the throttle allows it.
        /// </summary>
        public int AllInitDataInserted()
        {
            if (active_track != null)
            {
                ComputeParams();
            }
            return 0;
        }

        // Подготавливаем дополнительные высоты
        double[] additional_altitudes;
        int additional_altitudes_pos;
        /// <summary>
        /// Collects extra series for the next point. The first call allocates altitude_count slots,
        /// leaves slot 0 at 0 and fills slot 1; later calls fill slots 2, 3 and so on, giving [0,
        /// a, b] for three series. SetTrackData reads and then clears the buffer, so these calls
        /// must precede each point when altitude_count exceeds 1.
        /// </summary>
        public int SetAdditionalAltitudes(double alt1)
        {
            if (additional_altitudes == null)
            {
                additional_altitudes = new double[altitude_count];
                additional_altitudes[0] = 0;
                additional_altitudes[1] = alt1;
                additional_altitudes_pos = 2;
            }
            else
            {
                additional_altitudes[additional_altitudes_pos++] = alt1;
            }
            return 0;
        }
        /// <summary>
        /// A NaN height takes the previous point's value, or 0 for the first point, as a
        /// placeholder. When a real height arrives, every point since the last real one is
        /// re-interpolated linearly over distance_from_start. Example: real 50 m at 100 m, a gap
        /// point at 150 m and real 70 m at 200 m give a coefficient of 0.5, so the gap point gets
        /// 60 m.
        /// </summary>
        public void InterpolateNonExistentHeights(ref double height, double distance_to_prev, int _idx)
        {
            if (!Double.IsNaN(height))
            {
                if (last_avail_height_idx[_idx] != -1 && active_track.Count - last_avail_height_idx[_idx] > 1)
                {
                    double prev_dist = active_track[last_avail_height_idx[_idx]].distance_from_start;
                    double curr_dist = distance_stop + distance_to_prev;
                    double prev_h = active_track[last_avail_height_idx[_idx]].height[_idx];
                    double curr_h = height;

                    for (int i = last_avail_height_idx[_idx] + 1; i < active_track.Count; i++)
                    {
                        double _dist = active_track[i].distance_from_start;
                        double _coeff = (_dist - prev_dist) / (curr_dist - prev_dist);
                        active_track[i].height[_idx] = prev_h + (_coeff * (curr_h - prev_h));
                    }
                }
                // Count is the index the current point will take once SetTrackData adds it.
                last_avail_height_idx[_idx] = active_track.Count;
            }
            else
            {
                if (active_track.Count > 0)
                {
                    height = active_track[active_track.Count - 1].height[_idx];
                }
                else
                {
                    height = 0;
                }
            }
        }
        public int SetTrackData(TrackItem track)
        {

            // Dates become 1, 2, 3 only while every date seen so far is 0; the first real date
            // turns fake dating off until InitializeTrackData runs again.
            if (track.date == 0 && use_fake_date)
            {
                track.date = fake_date++;
            }
            else
            {
                use_fake_date = false;
            }

            // The track starts with the first point that has both a date and a height; that point
            // sets all start and stop dates and resets min/max to the infinities, so its own
            // values replace them.
            if (active_track.Count == 0 && date_start == 0)
            {
                if (track.date == 0 || Double.IsNaN(track.height))
                {
                    return 0;
                }
                last_avail_date_idx = -1;
                for (int i = 0; i < last_avail_height_idx.Length; i++)
                {
                    last_avail_height_idx[i] = -1;
                }

                draw_time_no_breaks_start = 0;
                time_no_breaks_stop = 0;
                draw_date_start = date_start = date_stop = track.date;
                active_min_height = active_min_speed = Double.PositiveInfinity;
                active_max_height = active_max_speed = Double.NegativeInfinity;
            }
            if (track.date != 0)
            {
                // Same interpolation as for heights, applied to dates between two real dates.
                // Example: 1000 at 0 m and 1100 at 400 m give a point at 100 m the date 1000 +
                // 0.25 * 100 = 1025.
                if (last_avail_date_idx != -1 && active_track.Count - last_avail_date_idx > 1)
                {
                    double prev_x = active_track[last_avail_date_idx].distance_from_start;
                    double curr_x = distance_stop + track.distance_to_prev;
                    long prev_date = active_track[last_avail_date_idx].date;
                    long curr_date = track.date;

                    for (int i = last_avail_date_idx + 1; i < active_track.Count; i++)
                    {
                        double _x = active_track[i].distance_from_start;
                        double _coeff = (_x - prev_x) / (curr_x - prev_x);
                        active_track[i].date = (long)(prev_date + (_coeff * (curr_date - prev_date)));
                    }
                }
                last_avail_date_idx = active_track.Count;
            }
            else
            {
                // A missing date copies the previous point's date for now; a later real date
                // overwrites it by interpolation.
                if (active_track.Count > 0)
                {
                    track.date = active_track[active_track.Count - 1].date;
                }
                else
                {
                    track.date = fake_date++;
                }
            }
            // Dates are settled before heights; both interpolations use distance_stop before this
            // point's distance is added.
            InterpolateNonExistentHeights(ref track.height, track.distance_to_prev, 0);

            // Extra series begin at 1 and are read in place from the SetAdditionalAltitudes
            // buffer.
            for (int j = 1; j < altitude_count; j++)
            {
                InterpolateNonExistentHeights(ref additional_altitudes[j], track.distance_to_prev, j);
            }

            // date_stop still holds the previous point's date here, so this must come before it is
            // updated; for the first point both are equal and the gap is 0.
            long time_from_prev_point = track.date - date_stop;
            if (time_from_prev_point > MAX_BREAK_TIME)
            {
                time_from_prev_point = 0;
            }

            date_stop = track.date;
            distance_stop += track.distance_to_prev;

            // Metres over seconds times 3.6 gives km/h, so 50 m in 10 s is 18 km/h; zero or
            // negative time gaps, such as copied dates, do not affect the speed range.
            if (active_track.Count >= 1)
            {
                long time_diff = track.date - active_track[active_track.Count - 1].date;
                if (time_diff > 0)
                {
                    double speed = track.distance_to_prev / time_diff * 3.6;

                    if (speed > active_max_speed)
                    {
                        active_max_speed = speed;
                    }
                    if (speed < active_min_speed)
                    {
                        active_min_speed = speed;
                    }
                }
            }

            // The buffer is dropped after use so the next point needs fresh SetAdditionalAltitudes
            // calls.
            InternalTrackItem added_item = new InternalTrackItem(track, additional_altitudes);
            additional_altitudes = null;
            additional_altitudes_pos = 0;
            // Running totals: each item adds its own segment and capped gap to the previous item's
            // totals.
            added_item.distance_from_start = added_item.distance_to_prev + (active_track.Count > 0 ? active_track[active_track.Count - 1].distance_from_start : 0);
            added_item.time_from_start = time_from_prev_point + (active_track.Count > 0 ? active_track[active_track.Count - 1].time_from_start : 0);
            active_track.Add(added_item);

            time_no_breaks_stop = added_item.time_from_start;

            //Find min and max heights
            foreach (double _height in added_item.height)
            {
                if (_height > active_max_height)
                {
                    active_max_height = _height;
                }
                if (_height < active_min_height)
                {
                    active_min_height = _height;
                }
            }

            return 0;
        }

        /*******************************************
         * Misc handlers
         *******************************************/
        private AltProfileForm form;

        /// <summary>
        /// Recreating pixel_idx_arr zeroes the column-to-index map, so clicks find nothing until
        /// the next DrawChart refills it.
        /// </summary>
        public int SetWindowSize(System.Drawing.Rectangle rect)
        {
            left = rect.Left;
            top = rect.Top;
            width = rect.Width;
            height = rect.Height;
            pixel_idx_arr = new int[width - margin + 10];
            ComputeParams();
            return 0;
        }

        /*******************************************
         * Graph drawing part
         *******************************************/
        /*
         * Main method responsible for computing steps
         * and parameters for drawing
         */
        private void ComputeParams()
        {
            // Nothing to scale before InitializeTrackData or after the list is dropped.
            if (active_track == null) { return ; }

            // An empty list or a start index past the end throws from the list indexer; the catch
            // keeps the previous scales.
            try
            {
                draw_time_no_breaks_start = active_track[draw_start_idx].time_from_start;

                draw_date_start = active_track[draw_start_idx].date;
                draw_distance_start = active_track[draw_start_idx].distance_from_start;

                double x_distance = 0;
                switch (xaxis)
                {
                    case XAxisValues.Distance:
                        x_distance = distance_stop - draw_distance_start;
                        break;
                    case XAxisValues.TimeDate:
                    case XAxisValues.ElapsedTime:
                        x_distance = (date_stop - draw_date_start);
                        break;
                    case XAxisValues.ElapsedTimeNoBreaks:
                        x_distance = (time_no_breaks_stop - draw_time_no_breaks_start);
                        break;
                }


                // Pixels per axis unit: a width of 520, a margin of 20 and a visible distance of
                // 1000 m give 0.5 px/m.
                active_x_step = (width - margin) / x_distance;

                // Height ranges under 1 m are scaled as if they were 1 m, so a flat track stays
                // flat instead of filling the plot.
                if (active_max_height - active_min_height < 1)
                {
                    active_y_alt_step = (height - margin) / 1.0;
                }
                else
                {
                    active_y_alt_step = (height - margin) / (active_max_height - active_min_height);
                }
                active_y_spd_step = (height - margin) / (active_max_speed - active_min_speed);

            }
            catch (System.ArgumentOutOfRangeException) { }
        }

        /*
         * Main method drawing the chart
         */
        int[] pixel_idx_arr;
        /// <summary>
        /// last_redraw is reset first, so the AppendTrackData throttle counts from the start of
        /// this paint.
        /// </summary>
        public int DrawChart(Graphics g)
        {
            last_redraw = DateTime.Now;
            if (active_track != null && active_track.Count > 0)
            {
                bool boundary_avail = false;
                // Draw boundary square
                if (left_boundary != -1 && right_boundary != -1)
                {
                    boundary_avail = true;
                    int first_x;
                    int second_x;
                    if (xaxis == XAxisValues.Distance)
                    {
                        // The selection band uses the same axis offsets as the curves, so it lines
                        // up with them.
                        first_x = margin + (int)((active_track[left_boundary].distance_from_start - draw_distance_start) * active_x_step);
                        second_x = margin + (int)((active_track[right_boundary].distance_from_start - draw_distance_start) * active_x_step);
                    }
                    else if (xaxis == XAxisValues.ElapsedTimeNoBreaks)
                    {
                        first_x = margin + (int)((active_track[left_boundary].time_from_start - draw_time_no_breaks_start) * active_x_step);
                        second_x = margin + (int)((active_track[right_boundary].time_from_start - draw_time_no_breaks_start) * active_x_step);
                    }
                    else
                    {
                        first_x = margin + (int)((active_track[left_boundary].date - draw_date_start) * active_x_step);
                        second_x = margin + (int)((active_track[right_boundary].date - draw_date_start) * active_x_step);
                    }
                    // The added 1 keeps a selection with one point visible as a one-pixel band.
                    g.FillRectangle(Brushes.AliceBlue, first_x, 0, (second_x - first_x + 1), height);
                }

                // Pens are made per paint and disposed after the axes are drawn.
                Pen pen_red = new Pen(Color.Red);
                Pen pen_magenta = new Pen(Color.Magenta);
                Pen pen_dark_red = new Pen(Color.DarkRed);
                Pen pen_blue = new Pen(Color.Blue);

                InternalTrackItem item;
                // The first drawn point seeds each series' previous point at the left edge of the
                // plot.
                InternalTrackItem prev_item = active_track[draw_start_idx];
                Point[] prev_point = new Point[altitude_count];
                for (int i = 0; i < altitude_count; i++)
                {
                    prev_point[i] = new Point();
                    prev_point[i].X = margin + (int)((0) * active_x_step);
                    prev_point[i].Y = height - margin - (int)((prev_item.height[i] - active_min_height) * active_y_alt_step);
                }
                Point new_point;
                // A zero time between the first two drawn points is treated as 1 s, so 30 m in 0 s
                // starts the speed line at 108 km/h.
                long _time = (active_track.Count > draw_start_idx + 1 ?
                                active_track[draw_start_idx + 1].date - prev_item.date :
                                0);
                if (_time == 0) { _time = 1; }
                double _speed = (active_track.Count > draw_start_idx + 1 ?
                                active_track[draw_start_idx + 1].distance_to_prev / _time * 3.6 :
                                0);
                Point prev_speed_point = new Point(margin + (int)((0) * active_x_step),
                                                    height - margin - (int)((_speed - active_min_speed) * active_y_spd_step));

                // Distance counted from the first drawn point, so the Distance axis starts at 0
                // px.
                double act_position = 0;

                // Each series' moving sum covers points i - cursor_w1 + 1 through i + cursor_w2
                // and starts with only the first drawn point.
                double[] height_sums = new double[altitude_count];
                for (int i = 0; i < altitude_count; i++)
                {
                    height_sums[i] = prev_item.height[i];
                }
                int cursor_w1 = 1;
                int cursor_w2 = 0;
                // The speed window starts empty (cursor_s1 0), since it sums segments, and the
                // first drawn point's own segment lies before the view.
                double distance_hsum = 0;
                int cursor_s1 = 0;
                int cursor_s2 = 0;

                // Seeded from the raw first height, so the first ascent or descent step compares a
                // smoothed value with a raw one.
                double prev_height = prev_item.height[0];
                double ascent = 0;
                double descent = 0;

                Array.Clear(pixel_idx_arr, 0, pixel_idx_arr.Length);

                for (int i = draw_start_idx + 1; i < active_track.Count; i++)
                {
                    item = active_track[i];

                    act_position += item.distance_to_prev;
                    double axis_value = 0;
                    switch (xaxis)
                    {
                        case XAxisValues.TimeDate:
                        case XAxisValues.ElapsedTime:
                            axis_value = (item.date - draw_date_start);
                            break;
                        case XAxisValues.Distance:
                            axis_value = act_position;
                            break;
                        case XAxisValues.ElapsedTimeNoBreaks:
                            axis_value = (item.time_from_start - draw_time_no_breaks_start);
                            break;
                    }

                    // cursor_x is relative to the plot, so GetIndexFromPixel subtracts margin to
                    // match; a later point in the same column overwrites an earlier one.
                    int cursor_x = (int)(axis_value * active_x_step);

                    if (cursor_x >= 0 && cursor_x < pixel_idx_arr.Length)
                    {
                        pixel_idx_arr[cursor_x] = i + 1;
                    }

                    if (isAltitude)
                    {

                        // If the current point was already pulled in as look-ahead it is not added
                        // again; moving i forward shifts one point from ahead to behind.
                        if (cursor_w2 > 0)
                        {
                            cursor_w2--;
                        }
                        else
                        {
                            for (int j = 0; j < altitude_count; j++)
                            {
                                height_sums[j] += item.height[j];
                            }
                        }
                        cursor_w1++;

                        // Looks ahead while dates stay within half the window. Example:
                        // averaging_amount 10 and 2 s spacing take two points ahead (4 s) but not
                        // the third (6 s > 5).
                        while (i + cursor_w2 + 1 < active_track.Count)
                        {
                            if (active_track[i + cursor_w2 + 1].date - item.date <= averaging_amount / 2)
                            {
                                for (int j = 0; j < altitude_count; j++)
                                {
                                    height_sums[j] += active_track[i + cursor_w2 + 1].height[j];
                                }
                                cursor_w2++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Drops points from the back until the oldest is within half the window,
                        // so the same example averages five points.
                        while (item.date - active_track[i - cursor_w1 + 1].date > averaging_amount / 2)
                        {
                            for (int j = 0; j < altitude_count; j++)
                            {
                                height_sums[j] -= active_track[i - cursor_w1 + 1].height[j];
                            }
                            cursor_w1--;
                        }

                        // Only series 0's smoothed height feeds ascent and descent.
                        double main_height = 0;
                        for (int j = 0; j < altitude_count; j++)
                        {
                            double x_new_height = height_sums[j] / (cursor_w1 + cursor_w2);
                            if (j == 0)
                            {
                                main_height = x_new_height;
                            }

                            Pen pen;
                            switch (j)
                            {
                                case 1:
                                    pen = pen_magenta;
                                    break;
                                case 0:
                                    pen = pen_red;
                                    break;
                                default:
                                    pen = pen_dark_red;
                                    break;
                            }
                            new_point = new Point(margin + cursor_x,
                                                height - margin - (int)((x_new_height - active_min_height) * active_y_alt_step));
                            g.DrawLine(pen, prev_point[j], new_point);
                            
                            prev_point[j] = new_point;
                        }
                        
                        // With a selection, only points inside it add to the totals, but
                        // prev_height still follows every point. Example: smoothed heights 100,
                        // 103 and 101 give an ascent of 3 and a descent of 2.
                        if (!boundary_avail || (boundary_avail && ((i >= left_boundary) && (i <= right_boundary))))
                        {
                            if (main_height > prev_height)
                            {
                                ascent += main_height - prev_height;
                            } else
                            {
                                descent += prev_height - main_height;
                            }
                        }
                        prev_height = main_height;
                    }

                    if (isSpeed)
                    {
                        // Same sliding scheme as heights, but the sum holds distance_to_prev, the
                        // segment ending at each point.
                        if (cursor_s2 > 0)
                        {
                            cursor_s2--;
                        }
                        else
                        {
                            distance_hsum += item.distance_to_prev;
                        }
                        cursor_s1++;

                        while (i + cursor_s2 + 1 < active_track.Count)
                        {
                            if (active_track[i + cursor_s2 + 1].date - item.date <= averaging_amount / 2)
                            {
                                distance_hsum += active_track[i + cursor_s2 + 1].distance_to_prev;
                                cursor_s2++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // The trailing side keeps points up to a full averaging_amount back, while
                        // look-ahead reaches half of it.
                        while (item.date - active_track[i - cursor_s1 + 1].date > averaging_amount)
                        {
                            distance_hsum -= active_track[i - cursor_s1 + 1].distance_to_prev;
                            cursor_s1--;
                        }

                        // The summed segments run from point i - cursor_s1 to i + cursor_s2, so
                        // that is the time they took. Speed is drawn only when the window spans a
                        // positive time. This keeps equal dates from dividing by zero.
                        if (active_track[i + cursor_s2].date - active_track[i - cursor_s1].date > 0)
                        {
                            _speed = distance_hsum / (active_track[i + cursor_s2].date - active_track[i - cursor_s1].date) * 3.6;
                            g.DrawLine(pen_blue, prev_speed_point, new_point = new Point(margin + cursor_x,
                                            height - margin - (int)((_speed - active_min_speed) * active_y_spd_step)));
                            prev_speed_point = new_point;
                        }
                    }

                    prev_item = item;
                }

                // Axes are drawn after the curves so they sit on top.
                this.DrawAxes(g);
                pen_red.Dispose(); pen_magenta.Dispose(); pen_dark_red.Dispose(); pen_blue.Dispose();
                // The reported span is a time span on every axis; on Distance it uses dates.
                double x_span = 0;
                if (boundary_avail)
                {
                    if (xaxis == XAxisValues.ElapsedTimeNoBreaks)
                    {
                        x_span = (active_track[right_boundary].time_from_start - active_track[left_boundary].time_from_start);
                    } else
                    {
                        x_span = (active_track[right_boundary].date - active_track[left_boundary].date);
                    }
                }
                else
                {
                    if (xaxis == XAxisValues.ElapsedTimeNoBreaks)
                    {
                        x_span = (time_no_breaks_stop - draw_time_no_breaks_start);
                    }
                    else
                    {
                        x_span = (date_stop - draw_date_start);
                    }
                }
                // Raised without a null check, so a subscriber, which DoModal attaches, must be
                // present.
                ValuesComputed(this, new ComputedValues(ascent, descent, boundary_avail ? (active_track[right_boundary].distance_from_start - active_track[left_boundary].distance_from_start) : (distance_stop - draw_distance_start), x_span));
            }
            return 0;
        }

        /*
         * Supplemental method for computing axis steps
         */
        private bool ComputeSteps(int wsize, double min_value, double max_value, int unit_step, ref double[] steps, int multiplier,
                                  out double min_show_val, out double max_show_val, out double out_mul)
        {
            // Fits ticks every unit_step pixels. Example: wsize 520, margin 20 and unit 125 give 4
            // ticks, so a 0 to 148 m range wants a step of 37, which becomes 40. The bounds then
            // round inward to multiples, giving ticks at 40, 80 and 120 for a range of 13 to 148.
            double max_steps = (wsize - margin) / (double)unit_step;
            double desired_step = (max_value - min_value) / max_steps;
            // A range too small for whole-unit steps reports no ticks through out_mul 0, which
            // callers test.
            if (desired_step < 1)
            {
                min_show_val = 0;
                max_show_val = 0;
                out_mul = 0;
                return false;
            }

            double min_step = 1;

            // Finds the power of multiplier whose decade brackets the desired step.
            while (!(min_step <= desired_step && min_step * multiplier >= desired_step))
            {
                min_step *= multiplier;
            }

            // Starts larger than any candidate's distance so the nearest candidate always wins; on
            // a tie the earlier one stays.
            double min_diff = min_step * multiplier * multiplier;
            int found_idx = 0;
            for (int i = 0; i < steps.Length; i++)
            {
                double y;
                if ((y = Math.Abs(desired_step - min_step * steps[i])) < min_diff)
                {
                    min_diff = y;
                    found_idx = i;
                }
            }

            min_step *= steps[found_idx];

            // The near-one addend acts as a ceiling, so the first tick is the first multiple at or
            // above min_value.
            min_show_val = Math.Floor(min_value / min_step + 0.999999999999) * min_step;
            max_show_val = Math.Floor(max_value / min_step) * min_step;
            out_mul = min_step;

            return true;
        }

        /// <summary>
        /// Inverts the chart mapping at the mouse position. Example on Distance: x 120, margin 20,
        /// 0.5 px/m and a start of 2000 m give 2200 m, shown as "2.2 km".
        /// </summary>
        public void MousePositionChanged(int x, int y, out string x_axis, out string spd_axis, out string alt_axis)
        {
            double value;
            switch (xaxis)
            {
                case XAxisValues.Distance:
                    value = (x - margin) / active_x_step + draw_distance_start;
                    value /= 1000.0;
                    x_axis = value.ToString("0.### km", CultureInfo.InvariantCulture);
                    break;
                case XAxisValues.ElapsedTimeNoBreaks:
                    value = (x - margin) / active_x_step + draw_time_no_breaks_start;
                    TimeSpan _span_notime = new TimeSpan((long)value * TimeSpan.TicksPerSecond);
                    x_axis = _span_notime.ToString();
                    break;
                case XAxisValues.ElapsedTime:
                    value = (x - margin) / active_x_step + (draw_date_start - date_start);
                    TimeSpan _span = new TimeSpan((long)value * TimeSpan.TicksPerSecond);
                    x_axis = _span.ToString();
                    break;
                case XAxisValues.TimeDate:
                    value = (x - margin) / active_x_step + draw_date_start;
                    DateTime date = new DateTime(1970, 1, 1) + new TimeSpan((long)value * TimeSpan.TicksPerSecond);
                    x_axis = date.ToString("yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                    break;
                default:
                    x_axis = "";
                    break;
            }

            // The same y is read against both vertical scales, giving speed and altitude at that
            // height.
            value = (height - margin - y) / active_y_spd_step + active_min_speed;
            spd_axis = value.ToString("0.# km/h", CultureInfo.InvariantCulture);

            value = (height - margin - y) / active_y_alt_step + active_min_height;
            alt_axis = value.ToString("0.# m", CultureInfo.InvariantCulture);
        }

        private void DrawAxes(Graphics g)
        {
            Brush brush = Brushes.Black;
            StringFormat FormVertical = new StringFormat(StringFormatFlags.DirectionVertical);
            double x_mul, min_show_val, max_show_val;

            // A height range too small for ticks leaves x_mul at 0, so only the axis line is drawn.
            ComputeSteps(height, active_min_height, active_max_height, 125, ref steps, multiplier, out min_show_val, out max_show_val, out x_mul);

            g.DrawLine(pen_black, new Point(margin, 0), new Point(margin, height - margin));

            if (x_mul > 0)
            {
                for (double value = min_show_val; value <= max_show_val; value += x_mul)
                {
                    int height_px = (int)((value - active_min_height) * active_y_alt_step);
                    g.DrawLine(pen_black, new Point(margin, height - margin - height_px),
                                          new Point(margin - 5, height - margin - height_px));
                    string text = value.ToString("0.#", CultureInfo.InvariantCulture);
                    Size text_size = TextRenderer.MeasureText(text, font_black);
                    // Labels are rotated, so the measured height sets the horizontal offset and
                    // half the width centers them on the tick.
                    g.DrawString(text, font_black, brush, new PointF(margin - 8 - text_size.Height,
                                                                        height - height_px - margin - text_size.Width/2), FormVertical);
                }
            }

            if (xaxis == XAxisValues.Distance)
            {
                ComputeSteps(width, draw_distance_start, distance_stop, 125, ref steps, multiplier, out min_show_val, out max_show_val, out x_mul);
            }
            else if (xaxis == XAxisValues.TimeDate)
            {
                // Date labels are longer, so ticks are spaced 200 px apart instead of 125.
                ComputeSteps(width, draw_date_start, date_stop, 200, ref time_steps, time_multiplier, out min_show_val, out max_show_val, out x_mul);

            }else if (xaxis == XAxisValues.ElapsedTime)
            {
                // Steps are computed on time since the track start so ticks fall on round elapsed
                // values, then shifted back to absolute dates to match the x scale. Example: with
                // a start of 1000 and a tick at 600 elapsed, the tick is placed at date 1600.
                ComputeSteps(width, draw_date_start - date_start, date_stop - date_start, 125, ref time_steps, time_multiplier, out min_show_val, out max_show_val, out x_mul);
                min_show_val += date_start;
                max_show_val += date_start;
            } else
            {
                ComputeSteps(width, draw_time_no_breaks_start, time_no_breaks_stop, 125, ref time_steps, time_multiplier, out min_show_val, out max_show_val, out x_mul);
            }

            g.DrawLine(pen_black, new Point(margin, height - margin),
                                  new Point(width, height - margin));

            if (x_mul > 0)
            {
                for (double value = min_show_val; value <= max_show_val; value += x_mul)
                {
                    double start = 0;
                    switch (xaxis)
                    {
                        case XAxisValues.Distance:
                            start = draw_distance_start;
                            break;
                        case XAxisValues.TimeDate:
                        case XAxisValues.ElapsedTime:
                            start = draw_date_start;
                            break;
                        case XAxisValues.ElapsedTimeNoBreaks:
                            start = draw_time_no_breaks_start;
                            break;
                    }
                    // Uses the same start offset as DrawChart so ticks line up with the curves.
                    int width_px = (int)((value - start) * active_x_step);
                    g.DrawLine(pen_black, new Point(width_px + margin, height - margin),
                                          new Point(width_px + margin, height - (margin - 5)));
                    double label_value = value;
                    string text;
                    if (xaxis == XAxisValues.Distance)
                    {
                        label_value /= 1000.0;
                        text = label_value.ToString("0.###", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Tick values are read as seconds from 1970. ElapsedTime subtracts the
                        // track start. The break-free axis subtracts only the epoch, so its raw
                        // seconds print as a TimeSpan.
                        DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local) + new TimeSpan((long)label_value * TimeSpan.TicksPerSecond);
                        if (xaxis == XAxisValues.TimeDate)
                        {
                            text = date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                        else if (xaxis == XAxisValues.ElapsedTime)
                        {
                            DateTime start_of_time_date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local) + new TimeSpan(date_start * TimeSpan.TicksPerSecond);
                            TimeSpan elapsed_date = date - start_of_time_date;
                            text = elapsed_date.ToString();
                        } else
                        {
                            DateTime start_of_time_date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
                            TimeSpan elapsed_date = date - start_of_time_date;
                            text = elapsed_date.ToString();
                        }
                    }
                    Size text_size = TextRenderer.MeasureText(text, font_black);
                    // Centers the label under its tick.
                    g.DrawString(text, font_black, brush, new PointF(width_px + margin - text_size.Width / 2,
                                                                     height - (margin - 8)));
                }
            }
        }

        /// <summary>
        /// Needs a prior DoModal, since it uses form; after it, appends no longer raise redraws and
        /// the form's handlers are detached.
        /// </summary>
        public void DestroyWindow()
        {
            if (destroy_fun != null)
            {
                destroy_fun();
            }
            is_shown = false;
            ValuesComputed -= values_computed_handler;
            NeedRedraw -= need_redraw_handler;
            Tools.windowHandleStack.RemoveTopMostWindow(form.Handle);
        }

        public int factorial(int arg)
        {
            int ret;
            if (arg == 1)
            {
                ret = arg;
            }
            else
            {
                ret = arg * factorial(arg - 1);
            }
            return ret;
        }

        /// <summary>
        /// TimeDate and ElapsedTime both use dates; ElapsedTimeNoBreaks uses time_from_start, in
        /// which gaps above MAX_BREAK_TIME count as zero; Distance uses cumulative metres.
        /// </summary>
        public enum XAxisValues
        {
            TimeDate,
            Distance,
            ElapsedTime,
            ElapsedTimeNoBreaks
        }
    }
}
