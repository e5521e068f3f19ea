-- AlleRel 本地数据库 (MySQL/MariaDB)：程序中SQL使用的四张表。
-- 列的顺序不可改动：TransactionDatabase 按位置读取 select * 的结果。
-- 可重复执行：已存在的表保持不变。

-- 快递条码表 (TransactionDatabase, DaoPacketInfo)
CREATE TABLE IF NOT EXISTS tb_packet_info (
    id          INT NOT NULL AUTO_INCREMENT,
    barcode     VARCHAR(40)  NOT NULL,
    weight      VARCHAR(40)  NULL,
    picPath     VARCHAR(120) NULL,
    recordDate  DATETIME     NULL,
    uploadInfo  INT NOT NULL DEFAULT 0,
    uuid        VARCHAR(64)  NULL,
    retryCount  INT NOT NULL DEFAULT 0,
    nextStaCode VARCHAR(40)  NULL,
    PRIMARY KEY (id)
) DEFAULT CHARSET = utf8mb4;

-- 用户信息表 (离线登录)
CREATE TABLE IF NOT EXISTS tb_user_info (
    id                INT NOT NULL AUTO_INCREMENT,
    userid            VARCHAR(40)  NULL,
    username          VARCHAR(120) NULL,
    userpwd           VARCHAR(120) NULL,
    status            VARCHAR(40)  NULL,
    clientprogramrole INT NOT NULL DEFAULT 0,
    PRIMARY KEY (id)
) DEFAULT CHARSET = utf8mb4;

-- 单号与省市区 (getAddrByCode)
CREATE TABLE IF NOT EXISTS tb_bill_info (
    id       INT NOT NULL AUTO_INCREMENT,
    billcode VARCHAR(40)  NOT NULL,
    province VARCHAR(120) NULL,
    city     VARCHAR(120) NULL,
    area     VARCHAR(120) NULL,
    PRIMARY KEY (id)
) DEFAULT CHARSET = utf8mb4;

-- 分拣计划表：省市区对应的格口 (getFactSlotAddr)
CREATE TABLE IF NOT EXISTS tb_sort_plan (
    province VARCHAR(120) NOT NULL DEFAULT '',
    city     VARCHAR(120) NOT NULL DEFAULT '',
    area     VARCHAR(120) NOT NULL DEFAULT '',
    slot     INT NOT NULL
) DEFAULT CHARSET = utf8mb4;
