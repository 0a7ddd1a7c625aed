/*
 * Allows only one running instance through a named mutex, then runs a message loop with no main
 * form, so the hidden Form's tray icon is the whole interface until Application.Exit is called.
 */
using System;
using System.Windows.Forms;
using System.Threading;//Mutex用

namespace TaskNotify
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            //Mutex名
            string MutexStr = "MyApplicationName";

            //Mutexのインスタンスを作成
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, MutexStr);

            bool hasHandle = false;

            try
            {
                try
                {
                    // A zero timeout tries once; a second instance fails here and returns.
                    hasHandle = mutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    //放棄されたMutexを取得したとき
                    hasHandle = true;
                }

                //Mutexの所有権を要求
                if (hasHandle == false)
                {
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                var f = new TaskNotify.Form();
                Application.Run();
            }
            finally
            {
                //Mutexを解放する
                if (hasHandle)
                {
                    // ReleaseMutex is only valid for the owner, hence the hasHandle check.
                    mutex.ReleaseMutex();
                }
                mutex.Close();
            }
        }


    }
}
