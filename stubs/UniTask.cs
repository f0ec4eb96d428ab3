// Stand-in for UniTask (UniRx.Async): a UniTask is a plain Task here.
global using UniTask = System.Threading.Tasks.Task;

namespace UniRx.Async
{
}
