/*
 * Tracks nested processing steps with a depth counter, writing indented start and end banners to
 * the console and timed entries through LogAPI.Debug. Start raises the depth and resets both
 * timers, and End prints the time since InitTime and lowers the depth, so Start and End are
 * expected in pairs. Log and Err report seconds since the previous timed call, because GetTime
 * moves ItemStartTime forward each time it runs.
 */
using System;
using KGIS.Framework.Utils;
namespace IDGForNDBG
{
    public class MsgHelper
    {
        /// <summary>
        /// Nesting depth; each level adds two spaces of indentation, and the number itself is
        /// printed in every line.
        /// </summary>
        private int MsgNum { get; set; }
        public DateTime InitTime { get; set; }
        public DateTime ItemStartTime { get; set; }

        // 开始一个处理单元
        public void Start(string pMsg)
        {
            MsgNum++;
            InitTime = DateTime.Now;
            // InitTime is one shared field, so End reports time since the most recent Start,
            // including a nested one.
            ItemStartTime = InitTime;
            string pMsgStart = string.Empty;
            for (int i = 0; i < MsgNum; i++)
            {
                pMsgStart += "  ";
            }
            pMsgStart = pMsgStart + MsgNum + "：↓↓↓↓↓↓开始执行：" + pMsg + " - " + InitTime.ToString() + " ↓↓↓↓↓↓ ";
            Console.WriteLine(pMsgStart);
            Msg(pMsg, true);
        }

        // 普通消息记录 默认自动写入日志文件
        public void Msg(string pMsg,bool pIsLog = true)
        {
            string pMsgTemp = string.Empty;
            for (int i = 0; i < MsgNum; i++)
            {
                pMsgTemp += "  ";
            }
            pMsgTemp = pMsgTemp + MsgNum + "正在执行：" + pMsg;
            Console.WriteLine("Msg:正在执行 " + pMsg);
            if (pIsLog)
                Log(pMsg);
        }

        // 写入日志
        public void Log(string pMsg)
        {
            string pMsgTemp = string.Empty;
            for (int i = 0; i < MsgNum; i++)
            {
                pMsgTemp += "  ";
            }
            pMsgTemp = pMsgTemp + MsgNum + "正在执行：" + pMsg;

            // For timed calls at 10.0 s and 12.5 s, the second entry reports 2.5.
            string pMsgResult = pMsgTemp + " - 耗时：" + GetTime(ItemStartTime);
            LogAPI.Debug(pMsgResult);
        }

        // 错误消息记录
        public void Err(string pMsg)
        {
            string pMsgTemp = string.Empty;
            for (int i = 0; i < MsgNum; i++)
            {
                pMsgTemp += "  ";
            }
            pMsgTemp = pMsgTemp + MsgNum + "Err：" + pMsg;

            string pMsgResult = pMsgTemp + " - 耗时：" + GetTime(ItemStartTime);
            LogAPI.Debug(pMsgResult);
        }

        // 返回抛出异常
        public void Throw()
        {
            string pMsg = string.Empty;
            for (int i = 0; i < MsgNum; i++)
            {
                pMsg += "  ";
            }
            pMsg = pMsg + MsgNum + "：------- 程序异常 ------";
            Console.WriteLine(pMsg);
            Err(pMsg);
            // Forces depth to 1 so End prints at level one and leaves depth at 0, whatever the
            // nesting was.
            MsgNum = 1;
            End();
        }

        // 处理完成
        public void End()
        {
            // Taken before the banner is built; this also moves ItemStartTime.
            string pTime = GetTime(InitTime);
            string pMsg = string.Empty;
            for (int i = 0; i < MsgNum; i++)
            {
                pMsg += "  ";
            }
            pMsg = pMsg + MsgNum + "：↑↑↑↑↑↑执行完成，总耗时：" + pTime + "↑↑↑↑↑↑";
            Console.WriteLine(pMsg);
            // An End without a matching Start takes depth below zero, and the indent loops then
            // add nothing.
            MsgNum--;
        }

        // 获取从开始到结束的计时
        private string GetTime(DateTime timeA)
        {
            DateTime pTimeB = DateTime.Now;
            // Fractional seconds as a double string.
            string pTime = (pTimeB - timeA).TotalSeconds.ToString();
            ItemStartTime = pTimeB;
            return pTime;
        }
    }
}
