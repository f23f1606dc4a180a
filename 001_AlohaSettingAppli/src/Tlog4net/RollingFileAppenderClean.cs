/*
 * Deletes old log files of date-rolling log4net appenders, once on demand and then daily at the
 * time held in TimerStartTime. DateClean sweeps at once. DateCleanTimer attaches the handler and
 * arms a static one-shot timer for the next occurrence of that time. Each firing waits out any
 * remaining minutes, sweeps, and rearms the timer, so the cycle repeats without AutoReset.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System;

using log4net;
using log4net.Appender;
using log4net.Repository;
using System.Timers;


namespace Tlog4net
{
    public class RollingFileAppenderClean
    {
        private static System.Timers.Timer dateCleanTimer = new System.Timers.Timer();

        /// <summary>
        /// Parsed with DateTime.Parse as a time on today's date. If it cannot be parsed, the
        /// scheduler falls back to a 24-hour interval.
        /// </summary>
        private static string timerStartTime = "00:00";
        public static string TimerStartTime
        {
            set { timerStartTime = value; }
            get { return timerStartTime; }
        }

        public static void DateClean()
        {
            DateCleanAction();
        }
        public static void DateCleanTimer()
        {
            SetDateCleanEventTimerProp();
            SetDateCleanEventTimer();
        }
        private static void SetDateCleanEventTimerProp()
        {
            dateCleanTimer.Elapsed += new System.Timers.ElapsedEventHandler(DateCleanEvent);
            dateCleanTimer.AutoReset = false;
        }
        private static void SetDateCleanEventTimer()
        {

            //時刻定義を取得
            if (dateCleanTimer==null)
            {
                return;
            }

            double tmpInterval = 0;
            try
            {
                DateTime evenTime = DateTime.Parse(timerStartTime);
                DateTime tmpNow = DateTime.Now;
                TimeSpan evenTimeSpan = evenTime - tmpNow;
                double tmpEvenTimeSpan = evenTimeSpan.TotalMilliseconds;

                // A target that is already past, or exactly now, moves to tomorrow. For example,
                // at 22:00 with 00:00 the span is -22 h, and adding 24 h gives 2 h.
                if (tmpEvenTimeSpan>0)
                {
                    tmpInterval = tmpEvenTimeSpan;
                }
                else
                {
                    tmpInterval = tmpEvenTimeSpan + (24 * 60 * 60 * 1000);
                }
            }
            catch (Exception ex)
            {
                // 86,400,000 ms is 24 hours.
                tmpInterval= double.Parse("86400000");
                
            }
            dateCleanTimer.Interval = tmpInterval;

            dateCleanTimer.Enabled = true;
        }
        /// <summary>
        /// If more than 3 minutes remain to today's target time, the timer is only rearmed.
        /// Otherwise the thread polls every 10 s until the time has passed and then sweeps. A
        /// firing just after the target, such as 00:00:01 for 00:00, gives a negative interval, so
        /// the sweep runs at once.
        /// </summary>
        static void DateCleanEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            double tmpInterval = 0;

            //時刻の取得(失敗したらタイマーを再設定)
            DateTime evenTime = DateTime.Now;
            DateTime tmpNow;
            TimeSpan evenTimeSpan;
            try
            {
                evenTime = DateTime.Parse(timerStartTime);
                tmpNow = DateTime.Now;
                evenTimeSpan = evenTime - tmpNow;
                tmpInterval = evenTimeSpan.TotalMilliseconds;
            }
            catch (Exception ex)
            {
                Thread.Sleep(1000);
                SetDateCleanEventTimer();
                return;
            }
            

            //指定時刻まで3分より長い場合はタイマーを再設定
            if (tmpInterval> 180000)
            {
                Thread.Sleep(1000);
                SetDateCleanEventTimer();
                return;
            }
            //伝えられた時間まで待つ
            while (tmpInterval>0)
            {
                //待つ間隔特に意味はない
                Thread.Sleep(10000);
                DateTime loopNow=DateTime.Now;
                tmpInterval = (evenTime - loopNow).TotalMilliseconds;
            }

            DateCleanAction();

            Thread.Sleep(1000);
            SetDateCleanEventTimer();
        }

        private static void DateCleanAction()
        {
            List<log4net.Appender.RollingFileAppender> targets = new List<log4net.Appender.RollingFileAppender>();

            foreach (ILoggerRepository repository in LogManager.GetAllRepositories())
            {
                foreach (var appender in repository.GetAppenders())
                {

                    log4net.Appender.RollingFileAppender target = appender as log4net.Appender.RollingFileAppender;
                    // Only appenders rolling by date with MaxSizeRollBackups of at least 1 are
                    // swept. A value of 0 or below leaves that appender's files alone.
                    if (target != null && target.RollingStyle == RollingFileAppender.RollingMode.Date
                        && target.MaxSizeRollBackups >= 1)
                    {
                        targets.Add(target);
                    }
                }
            }

            if (targets.Count == 0)
            {
                return;
            }

            foreach (var target in targets)
            {
                // A failure on one appender is swallowed so that the remaining appenders are still
                // swept.
                try
                {
                    DateCleanAction(target);
                }
                catch (Exception ex)
                {

                }

            }
        }

        private static void DateCleanAction(log4net.Appender.RollingFileAppender appender)
        {
            string fileFullPath = appender.File;
            int num = appender.MaxSizeRollBackups;

   
            // Only this appender's own logs (its file name plus the date) are considered.
            string[] tmpLogFiles = Directory.GetFiles(Path.GetDirectoryName(fileFullPath), Path.GetFileName(fileFullPath) + "*", SearchOption.TopDirectoryOnly);
            DateTime cleanLimitDate;
            DateTime nowDate = DateTime.Now;
            nowDate = nowDate.AddDays(-num);
            // The limit is midnight of the day num days ago. For example, num 7 on the 10th at
            // 15:00 gives the 3rd at 00:00. Matching files created before that moment are deleted.
            // The decision uses file creation time, not the date in the file name.
            cleanLimitDate =  DateTime.Parse(nowDate.ToString("yyyy/MM/dd"));
            foreach (string file in tmpLogFiles)
            {
                try
                {
                    //ファイルの作成日時
                    DateTime fileCreateTime = System.IO.File.GetCreationTime(file);
                    if (cleanLimitDate > fileCreateTime)
                    {
                        // A file that cannot be read or deleted is skipped, and the loop moves on
                        // to the next one.
                        System.IO.File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                }
            }


        }
    }
}
