using Jalmenex.ProgrammableRelay;

namespace Simulator
{
    /// <summary>
    /// 功能块代理类型
    /// </summary>
    /// <param name="program">输出的目标程序块</param>
    /// <param name="args">以第一参数（若有）作为起始触点</param>
    public delegate void FunctionalBlock(ProgramCode program, params object[] args);
}
