using System;
using System.Runtime.InteropServices;  // DLL support
using System.IO.Pipes;
using System.Security.Principal;
using fastJSON;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;


namespace CMSSDK
{
	// 回呼函數主要是轉檔完成會呼叫此函數 回傳目前完成進度
	// iResult 0~99 轉檔中 回覆  100 轉檔完成 reply
    public delegate void CONVERT_CALLBACK(IntPtr pParam, int iResult);
}
