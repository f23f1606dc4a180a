/*
 * Deletes old log files written by log4net date-rolling file appenders, either once on demand or
 * every day at the clock time held in TimerStartTime. DateClean runs the sweep at once.
 * DateCleanTimer subscribes the handler and arms a one-shot timer for the next occurrence of that
 * time. When the timer fires, DateCleanEvent waits for the target if it is close, runs the sweep
 * and then re-arms the timer, so the schedule chains itself. For each qualifying appender, the
 * sweep removes files matching its file name that were created before its MaxSizeRollBackups-day
 * cutoff.
 */
using log4net.Appender;
using System;

namespace Tlog4net
{
    public class RollingFileAppenderClean
    {
        #region "Timerイベント処理"
        /// <summary>
        ///  ログ掃除を行う時刻をセットする
        /// </summary>
        public static string TimerStartTime { get; set; } = "00:00";

        /// <summary>
        /// タイマー定義
        /// </summary>
        private static System.Timers.Timer dateCleanTimer = new System.Timers.Timer();

        /// <summary>
        /// ファイル掃除処理（同期）
        /// </summary>
        public static void DateClean()
        {
            // Runs on the caller's thread and scans only the appenders log4net has at call time,
            // so log4net must be configured first.
            DateCleanAction();
        }

        /// <summary>
        /// ファイル掃除処理（非同期(定刻)）
        /// </summary>
        public static void DateCleanTimer()
        {
            // Each call of this method adds DateCleanEvent again, so calling it twice makes each
            // firing run the handler twice.
            SetDateCleanEventTimerProp();
            SetDateCleanEventTimer();
        }

        /// <summary>
        /// ファイル掃除タイマーのイベント登録
        /// </summary>
        private static void SetDateCleanEventTimerProp()
        {
            dateCleanTimer.Elapsed += new System.Timers.ElapsedEventHandler(DateCleanEvent);
            // The timer stops after one firing and is re-armed by SetDateCleanEventTimer, so each
            // wait is recomputed from the clock instead of repeating a fixed 24-hour period.
            dateCleanTimer.AutoReset = false;
        }

        /// <summary>
        /// ファイル掃除処理(非同期(定刻)）
        /// </summary>
        private static void SetDateCleanEventTimer()
        {
            if (dateCleanTimer == null) { return; }


            // 定義したインターバル時間
            double intervalMilliTime;

            //// 今日の予定登録
            try
            {
                // Parsing a bare time such as "00:00" gives today's date at that time, so the
                // difference below is measured against today.
                DateTime dtTimerTime     = DateTime.Parse(TimerStartTime);
                DateTime dtNow           = DateTime.Now;
                TimeSpan tsTimeDifference = dtTimerTime - dtNow;
                double   targetTimeMilli  = tsTimeDifference.TotalMilliseconds;

                // Example: with start "02:00" and now 20:30, the difference is -18.5 h, so the
                // else branch adds a day and arms for 5.5 h; at 01:00 the difference is +1 h and
                // is used as is.
                if (targetTimeMilli > 0)
                {
                    // 実行予定時間とNowの差がプラスの場合（定刻での実行予定がある場合）
                    // 実行予定時間と、現在時刻の差を、インターバルで定義
                    intervalMilliTime = targetTimeMilli;
                }
                else
                {
                    // 実行予定時間とNowの差がマイナスの場合（定刻での実行予定がない場合）
                    // 1日に該当する時間から実行予定時間（前日の実行予定時間）を引いて
                    // 実行予定時間と、現在時刻の差を、インターバルで定義
                    //   0時0分の場合は、1日ー0時0分
                    //   20時0分の場合は、1日ー20時0分
                    intervalMilliTime = targetTimeMilli + 86400000d;
                }
            }
            catch (Exception)
            {
                // If TimerStartTime cannot be parsed, the timer waits a full day (86,400,000 ms)
                // from now.
                intervalMilliTime = double.Parse("86400000");
            }

            // タイマーのIntervalにセット、開始
            dateCleanTimer.Interval = intervalMilliTime;
            dateCleanTimer.Enabled = true;
        }

        /// <summary>
        /// ファイル掃除（日付チェック）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DateCleanEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            //// ファイル掃除を「定刻」に定義
            // 定義したインターバル時間
            double intervalMilliTime    = 0;
            DateTime dtTimerTime        = DateTime.Now;

            try
            {
                // The target is again today's date at TimerStartTime, so a firing after that time
                // gives a negative difference and the sweep runs without waiting.
                dtTimerTime = DateTime.Parse(TimerStartTime);
                DateTime dtRecentTimerTime = DateTime.Now;
                TimeSpan tsTimeDifference = dtTimerTime - dtRecentTimerTime;
                intervalMilliTime = tsTimeDifference.TotalMilliseconds;
            }
            catch (Exception)
            {
                // 応急処置として
                System.Threading.Thread.Sleep(1000);
                // On a parse failure this firing skips the sweep and re-arms, which with the same
                // bad value means a retry in 24 hours.
                SetDateCleanEventTimer();
                return;
            }
            
            // 定刻まで3分を超えてイベントが発生した場合
            if (intervalMilliTime > 180000)
            {
                // 応急処置として
                System.Threading.Thread.Sleep(1000);
                // A firing more than three minutes (180,000 ms) before the target counts as early:
                // no sweep is run, and re-arming recomputes the remaining wait.
                SetDateCleanEventTimer();
                return;
            }

            // 定刻の到着まで待
            while (intervalMilliTime > 0)
            {
                // ちょっと待つー
                System.Threading.Thread.Sleep(10000);

                // 10秒進んだ後に再計算
                DateTime dtNow = DateTime.Now;
                // Polling in 10-second steps starts the sweep up to about 10 s after the target;
                // the loop ends once the difference reaches zero or below.
                intervalMilliTime = (dtTimerTime - dtNow).TotalMilliseconds;
            };

            // 定刻に達したため実行
            DateCleanAction();

            // 次回（翌日）の予定時刻をスケジュール
            System.Threading.Thread.Sleep(1000);
            // The clock is past today's target here, so the recomputed interval falls on the next
            // day's target and the daily chain continues.
            SetDateCleanEventTimer();
        }
        #endregion

        /// <summary>
        /// ファイル掃除処理
        /// </summary>
        private static void DateCleanAction()
        {
            // 掃除の対象となるログ出力先の一覧
            System.Collections.Generic.List<RollingFileAppender> appenderList = new System.Collections.Generic.List<RollingFileAppender>();

            // 掃除の対象となるファイルパスの一覧
            foreach (log4net.Repository.ILoggerRepository repositry in log4net.LogManager.GetAllRepositories())
            {
                // Repositoryを利用してAppenderの一覧を取得する
                foreach (log4net.Appender.IAppender appender in repositry.GetAppenders())
                {
                    // ようはRollingFileAppenderを探す。
                    RollingFileAppender rollingAptnd = appender as RollingFileAppender;
                    if (rollingAptnd != null)
                    {
                        // Only appenders that roll by date and keep at least one backup take part;
                        // an appender with MaxSizeRollBackups below 1 keeps all its files.
                        if (rollingAptnd.RollingStyle == RollingFileAppender.RollingMode.Date && rollingAptnd.MaxSizeRollBackups >= 1)
                        {
                            appenderList.Add(rollingAptnd);
                        }
                    }
                }
            }

            if (appenderList.Count == 0)
            {
                return;
            }

            foreach (RollingFileAppender appender in appenderList)
            {
                // A failure on one appender, such as a missing directory, is swallowed so the
                // remaining appenders are still swept.
                try
                {
                    DateCleanAction(appender);
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// ファイル掃除処理
        /// </summary>
        /// <param name="appender">ログ出力先</param>
        private static void DateCleanAction(RollingFileAppender appender)
        {
            // 出力先
            string logFilePath = appender.File;
            //出力したログファイルを何世代化保存するか
            int intBackupCount = appender.MaxSizeRollBackups;

            //メインで設定されているログファイルが格納されているディレクトリ内の、このログファイル（名前＋日付）の一覧を取得する
            string[] fileNameList = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(logFilePath), System.IO.Path.GetFileName(logFilePath) + "*", System.IO.SearchOption.TopDirectoryOnly);

            // intBackupCount日へ遡った日付を算出
            DateTime dtBackupCountDays = DateTime.Parse(DateTime.Now.AddDays(intBackupCount * -1).ToString("yyyy/MM/dd"));
            
            // Only this appender's own logs are checked; other files in the folder are left alone.
            foreach (string fileName in fileNameList)
            {
                // Example: with MaxSizeRollBackups 7 and now at 15:00, the cutoff is midnight
                // seven days ago; a file created the evening before that midnight is deleted, and
                // one created just after it is kept. The pattern is the file name plus *, so the
                // active log file is checked too.
                try
                {
                    // ファイルの作成日付
                    DateTime dtLastWriteDate = System.IO.File.GetCreationTime(fileName);

                    // 日付によるバックアップファイル状況を判定しファイル削除判定
                    if (dtBackupCountDays > dtLastWriteDate)
                    {
                        System.IO.File.Delete(fileName);
                    }
                }
                catch (Exception)
                {
                    // A file that cannot be read or deleted is skipped and the loop moves on to
                    // the next one.
                    continue;
                }
            }
        }
    }
}
