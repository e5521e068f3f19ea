namespace AlleRel
{
    /// <summary>
    /// 初始化过程返回的状态结果
    /// </summary>
    public enum InitStatus
    {
        /// <summary>
        /// 初始化成功
        /// </summary>
        StatusSuccess = 0,
        /// <summary>
        /// 没有找到加密狗
        /// </summary>
        StatusNoEncryptedDog = -1,
        /// <summary>
        /// 算法的初始化错误
        /// </summary>
        StatusAlgorithmError = -2,
        /// <summary>
        /// 模型的读码规则初始化错误
        /// </summary>
        StatusModulReadCodeError = -3,
        /// <summary>
        /// 模型的读重量规则初始化错误
        /// </summary>
        StatusModulReadWeightError = -4,
        /// <summary>
        /// 模型的读码过滤初始化错误
        /// </summary>
        StatusCodeRuleFilterError = -5,
        /// <summary>
        /// 模型的输出初始化错误
        /// </summary>
        StatusModuleOutputError = -6,
        /// <summary>
        /// 三维相机初始化错误
        /// </summary>
        Status3DCameraError = -7,
        /// <summary>
        /// 相机目录下的相机数量不对
        /// </summary>
        StatusCarmeraCountError = -8,
        /// <summary>
        /// 平台对应模型的配置文件错误
        /// </summary>
        StatusCFGError = -9,
        /// <summary>
        /// 需要重新初始化，导致初始化被终止了
        /// </summary>
        StatusInitialAgainError = -10
    }
}
