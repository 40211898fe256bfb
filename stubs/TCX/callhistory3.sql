-- Stand-in for the phone system's call-history table: the plainest schema that its callers read.
CREATE TABLE IF NOT EXISTS callhistory3 (
    from_no    varchar(64),
    to_no      varchar(64),
    starttime  timestamp,
    answertime timestamp,
    duration   interval,
    totalcost  numeric(12, 4)
);
